/*
 * Converts one drawing group, made of a block reference with xdata plus primitive entities, into
 * new solids and into an IFC-side component. CreateGroup reads the group inside the caller's
 * transaction, keeping the block reference's xdata and component type and making one converter per
 * data-prefixed primitive. ACADDraw then draws those converters and puts the new ids into a fresh
 * group, and GetSRComponent packs their graphics with the xdata properties. CountEntities is a
 * separate read-only pass over a group that only counts convertible members. InsertionPoint,
 * InsertDataBlock and GetSRComponent all read mXData, which is set on every instance CreateGroup
 * returns.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using SyleVia.IFCManager;

namespace FenteRix
{
    /// <summary>
    /// One AutoPLANT group: the xdata of its block reference and its AT_ primitives, redrawn as
    /// solids in an SR_ group of the same name.
    /// </summary>
    public class DEC_AP_Group
    {
        private string mName;
        private string mCompType;
        private string mLayer;
        private TypedValue[] mXData;
        private List<IAPBaseCEntity> mAPObjects;
        /// <summary>
        /// Counts primitives that had no converter or failed Initialize; primitives that fail while
        /// drawing are not counted here and show up only through ACADDraw's drawn count.
        /// </summary>
        private int mFailedCount;
        /// <summary>
        /// Stays false until ACADDraw has run.
        /// </summary>
        private bool mIsFullyConverted;

        public DEC_AP_Group()
        {
            mAPObjects = new List<IAPBaseCEntity>();
        }

        /// <summary>
        /// True after ACADDraw when every primitive of the group was drawn.
        /// </summary>
        public bool IsFullyConverted
        {
            get { return mIsFullyConverted; }
        }

        private static bool IsBlockReference(string className)
        {
            // Prefix test that ignores case, so any class name starting with the block-reference
            // constant counts.
            return className.StartsWith(DEC_AP_CONST.AT_BLOCKREFERENCE, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads the group; returns null when it has no block reference carrying xdata or cannot be
        /// read. Primitives that have no converter or fail to initialise are counted as failed.
        /// </summary>
        public static DEC_AP_Group CreateGroup(Group grp, string key, Database db, Transaction tr)
        {
            // Any exception while reading is logged, and null is returned, so a partly read group
            // is dropped.
            try
            {
                DEC_AP_Group apGroup = new DEC_AP_Group();
                apGroup.mName = key;
                foreach (ObjectId id in grp.GetAllEntityIds())
                {
                    Entity ent = tr.GetObject(id, OpenMode.ForRead) as Entity;
                    if (ent == null)
                        continue;

                    // The name is upper-cased, so the data-prefix test further down matches only
                    // if the constant is upper-case.
                    string className = ent.GetRXClass().Name.ToUpper();
                    if (IsBlockReference(className))
                    {
                        if (ent.XData != null)
                        {
                            // A later block reference with xdata overwrites the xdata and type of
                            // an earlier one; a block reference without xdata leaves both as they
                            // were.
                            apGroup.mXData = ent.XData.AsArray();
                            apGroup.mCompType = DEC_CADHelper.GetAPCompType(ent);
                        }
                    }
                    else if (className.StartsWith(DEC_AP_CONST.AT_DATAPREFIX))
                    {
                        // The first primitive reached gives the layer later used to name the data
                        // block's layer.
                        if (apGroup.mLayer == null)
                            apGroup.mLayer = ent.Layer;

                        IAPBaseCEntity apObject = DEC_AP_EntityProcessor.CreateConverter(className);
                        // Only PV_SUCCESS counts as initialised; a missing converter or any other
                        // return value counts as a failure.
                        if (apObject != null && apObject.Initialize(ent) == DEC_AP_CONST.PV_SUCCESS)
                            apGroup.mAPObjects.Add(apObject);
                        else
                            apGroup.mFailedCount++;
                    }
                }
                // A group with primitives but no xdata-bearing block reference gives null, while a
                // group with xdata and no primitives is still returned.
                if (apGroup.mXData != null)
                    return apGroup;
            }
            catch (System.Exception ex)
            {
                Logger.GLogger.LogError("DEC_AP_Group.CreateGroup failed for group {0}: {1}", key, ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Draws every primitive into a new group named as the old one with AT_ turned into SR_.
        /// Level2 also keeps the group's data on a PVDummy block reference in that group.
        /// </summary>
        public void ACADDraw(Database db, Transaction tr, string level)
        {
            ObjectIdCollection grpIds = new ObjectIdCollection();
            int drawnCount = 0;
            // Each primitive is drawn on its own, so an exception in one is logged and the rest
            // still draw; a null or empty id collection is not counted as drawn.
            foreach (IAPBaseCEntity apObject in mAPObjects)
            {
                try
                {
                    ObjectIdCollection ids = apObject.DrawMe(db);
                    if (ids != null && ids.Count > 0)
                    {
                        foreach (ObjectId id in ids)
                            grpIds.Add(id);
                        // Counts primitives, not solids: a primitive that draws three solids adds
                        // one.
                        drawnCount++;
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.GLogger.LogError("DEC_AP_Group.ACADDraw failed drawing {0} of {1}: {2}", apObject.APType, mName, ex.Message);
                }
            }

            // The level test ignores case, so "level2" also adds the data block. The block is
            // added only if at least one primitive was drawn.
            if (drawnCount > 0 && string.Compare(level, "Level2", true) == 0)
            {
                ObjectId blockId = InsertDataBlock(db, tr);
                if (blockId != ObjectId.Null)
                    grpIds.Add(blockId);
            }

            // When nothing was drawn, no new group is created.
            if (grpIds.Count > 0)
            {
                // Replace changes every occurrence of the data prefix in the name, not only a
                // leading one; a name without the prefix gets the SR prefix put in front.
                string newName = mName.Contains(DEC_AP_CONST.AT_DATAPREFIX) ? mName.Replace(DEC_AP_CONST.AT_DATAPREFIX, DEC_AP_CONST.SR_DATAPREFIX) : DEC_AP_CONST.SR_DATAPREFIX + mName;
                DBDictionary groupDict = tr.GetObject(db.GroupDictionaryId, OpenMode.ForWrite) as DBDictionary;
                Group group = new Group(newName, true);
                groupDict.SetAt(newName, group);
                tr.AddNewlyCreatedDBObject(group, true);
                group.Append(grpIds);
                Logger.GLogger.LogInformation("Group created {0}", newName);
            }

            // Example: four primitives read, one of which failed Initialize, gives a failed count
            // of 1, so the result is false even if the other three drew. A group with no
            // primitives also gives false, because its drawn count is 0.
            mIsFullyConverted = mFailedCount == 0 && drawnCount > 0 && drawnCount == mAPObjects.Count;
        }

        /// <summary>
        /// Inserts PVDummy at the component's insertion point with a copy of the group's xdata.
        /// </summary>
        private ObjectId InsertDataBlock(Database db, Transaction tr)
        {
            BlockTable blockTable = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            // Without the dummy block definition in the drawing, Null is returned and ACADDraw
            // adds nothing for the data block.
            if (!blockTable.Has(DEC_AP_CONST.DUMMYBLOCK))
                return ObjectId.Null;

            BlockTableRecord modelSpace = (BlockTableRecord)tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
            BlockReference blockRef = new BlockReference(InsertionPoint, blockTable[DEC_AP_CONST.DUMMYBLOCK]);
            // mLayer is set here, because this runs only after at least one primitive drew, and
            // reading that primitive set mLayer.
            blockRef.Layer = DEC_CADHelper.CreatePVLayer(mLayer, db, DEC_AP_CONST.SR_DATAPREFIX);
            ObjectId blockId = modelSpace.AppendEntity(blockRef);
            tr.AddNewlyCreatedDBObject(blockRef, true);
            // The block reference gets a rebuilt copy of the stored xdata array, so the new block
            // carries the same application data as the source block reference.
            blockRef.XData = DEC_CADHelper.ConvertToResBuffer(mXData);
            return blockId;
        }

        /// <summary>
        /// The equipment location point, else the component origin, else the world origin.
        /// </summary>
        private Point3d InsertionPoint
        {
            get
            {
                object pnt = XDataReader.ReadxDataProperty(mXData, DEC_AP_CONST.AT_EQP_APP, DEC_AP_CONST.AT_EQP_APP_PROP_INSPOINT);
                // The value is tested by type, not for null, so any value that is not a point
                // falls through to the component origin.
                if (!(pnt is Point3d))
                    pnt = XDataReader.ReadxDataProperty(mXData, DEC_AP_CONST.AT_COMP_APP, "ORG");
                return pnt is Point3d ? (Point3d)pnt : Point3d.Origin;
            }
        }

        /// <summary>
        /// Builds the IFC component: type, class, name, insertion point, one graphic per primitive,
        /// the xdata properties and, where the mapping file has them, the mapped Plant 3D names.
        /// </summary>
        public SR_Component GetSRComponent(Group grp, Database db, Transaction tr)
        {
            List<SR_Graphic> graphics = new List<SR_Graphic>();
            foreach (IAPBaseCEntity apObject in mAPObjects)
            {
                // A primitive that gives no graphic is skipped, so there can be fewer graphics
                // than primitives.
                SR_Graphic graphic = apObject.GetSRGraphics();
                if (graphic != null)
                    graphics.Add(graphic);
            }

            Dictionary<string, SR_Property> props = new Dictionary<string, SR_Property>();
            // The AP properties are added before the mapped ones, and AddProperty overwrites by
            // name, so a mapped property with the same name replaces the xdata one and takes the
            // P3D group.
            foreach (KeyValuePair<string, object> kvp in CompPropsCollection.ConvertXDatatoDict(mXData))
                AddProperty(props, kvp.Key, kvp.Value, "AP");
            // If the mapping fails, the failure is logged only as information; properties mapped
            // before the exception stay, and the component is still built.
            try
            {
                foreach (KeyValuePair<string, object> kvp in CompPropsCollection.GetMappedProps(mXData, mCompType))
                    AddProperty(props, kvp.Key, kvp.Value, "P3D");
            }
            catch (System.Exception ex)
            {
                Logger.GLogger.LogInformation("DEC_AP_Group.GetSRComponent has no mapped properties for {0}: {1}", grp.Name, ex.Message);
            }

            // The class comes from the CLS xdata value; without it, equipment becomes
            // "MiscEquipment" and any other type uses the component type itself.
            string apClass = XDataReader.ReadxDataProperty(mXData, DEC_AP_CONST.AT_COMP_APP, "CLS") as string;
            if (string.IsNullOrEmpty(apClass))
                apClass = mCompType == DEC_AP_CONST.AT_EQUIPMENT ? "MiscEquipment" : mCompType;

            Point3d insPnt = InsertionPoint;
            // The component takes the group's current name, not the key that CreateGroup stored.
            return new SR_Component(mCompType, apClass, grp.Name, new SR_Point3D(insPnt.X, insPnt.Y, insPnt.Z), graphics, props);
        }

        private static void AddProperty(Dictionary<string, SR_Property> props, string name, object value, string groupName)
        {
            // Null values make no property at all.
            if (value == null)
                return;

            SR_PropertyType type = SR_PropertyType.SR_DT_String;
            // Doubles, ints, shorts, points and vectors keep their own types; anything else
            // becomes a string, e.g. a bool true is stored as "True".
            if (value is double)
                type = SR_PropertyType.SR_DT_Double;
            else if (value is int || value is short)
            {
                type = SR_PropertyType.SR_DT_Int;
                // A short is widened to int, so the stored value matches SR_DT_Int.
                value = Convert.ToInt32(value);
            }
            else if (value is Point3d)
            {
                Point3d pnt = (Point3d)value;
                type = SR_PropertyType.SR_DT_Point3D;
                value = new SR_Point3D(pnt.X, pnt.Y, pnt.Z);
            }
            else if (value is Vector3d)
            {
                Vector3d vec = (Vector3d)value;
                type = SR_PropertyType.SR_DT_Vector3D;
                value = new SR_Vector3D(vec.X, vec.Y, vec.Z);
            }
            else if (!(value is string))
                value = value.ToString();

            props[name] = new SR_Property(name, value, type, groupName);
        }

        /// <summary>
        /// Names the cost category of the group's block reference and counts the members that have
        /// a converter; false when no block reference gives an AutoPLANT type.
        /// </summary>
        public static bool CountEntities(Group grp, string key, Database db, Transaction tr, out string compType, out int count)
        {
            // The outputs are set first, so they hold empty and 0 even when an exception ends the
            // scan.
            compType = string.Empty;
            count = 0;
            try
            {
                foreach (ObjectId id in grp.GetAllEntityIds())
                {
                    Entity ent = tr.GetObject(id, OpenMode.ForRead) as Entity;
                    if (ent == null)
                        continue;

                    string className = ent.GetRXClass().Name.ToUpper();
                    if (IsBlockReference(className))
                    {
                        // When several block references give a type, the last non-empty one wins.
                        string entType = DEC_CADHelper.GetAPCompType(ent);
                        if (entType.Length > 0)
                            compType = entType;
                    }
                    else if (DEC_AP_EntityProcessor.CreateConverter(className) != null)
                    {
                        count++;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.GLogger.LogError("DEC_AP_Group.CountEntities failed for group {0}: {1}", key, ex.Message);
                // The count may hold a partial tally when false is returned here.
                return false;
            }
            // The result depends only on the type; the count is filled even when the result is
            // false.
            return compType.Length > 0;
        }
    }
}
