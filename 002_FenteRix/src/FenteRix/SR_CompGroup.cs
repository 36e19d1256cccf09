/*
 * Builds a component record from an AutoCAD group: it finds a group of interest that an entity
 * belongs to through its persistent reactors, walks the group's members, takes layer and color
 * from ordinary entities and xdata from the block reference, and classifies the block by which
 * registered applications it has xdata for. The static GetSRGrp overloads create and Init the
 * object; every accessor then reads from the stored xdata array. The mapped dictionaries are built
 * on first access and cached, while the AP accessors rescan the array on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace FenteRix
{
    /// <summary>
    /// has both Plant3D and SmartPlant data
    /// </summary>
    public class SR_CompGroup
    {
        private string mName;
        private string mCompType;
        private string mLayer;
        private string mP3DClass;
        private string mCompLineNumber;
        private int mColorIndex;
        private Point3d mInsertionPnt;
        /// <summary>
        /// Raw xdata of the group's block reference; every reader in the class scans this array, so
        /// it must be set by Init before any accessor is used.
        /// </summary>
        private TypedValue[] mXData;
        /// <summary>
        /// The three dictionaries stay null until their property is first read, then hold the
        /// computed result.
        /// </summary>
        private Dictionary<string, object> mP3DMappedProps;
        private Dictionary<string, object> mP3DLineProps;
        private Dictionary<string, object> mSRProps;

        public Point3d InsertionPnt
        {
            get { return mInsertionPnt; }
        }

        public string P3DClass
        {
            get { return mP3DClass; }
        }

        public string LineNumber
        {
            get { return mCompLineNumber; }
        }
        
        public string CompType
        {
            get { return mCompType; }
        }

        public TypedValue[] XData
        {
            get { return mXData; }
        }

        public string Layer
        {
            get { return mLayer; }
        }

        public int ColorIndex
        {
            get { return mColorIndex; }
        }

        public string Name
        {
            get { return mName; }
        }

        public void Init(string name, string compTyp, TypedValue[] xData, string layer, int colorIndex)
        {
            mName = name;
            mCompType = compTyp;
            mXData = xData;
            mLayer = layer;
            mColorIndex = colorIndex;
            mCompLineNumber = null;
            // The literal equals DEC_AP_CONST.AT_EQUIPMENT, so only plain equipment takes this
            // branch; Nozzle, Piping, Structural and empty types all read a line number instead
            // and leave P3DClass and InsertionPnt unset.
            if (compTyp == "Equipment")
            {
                mP3DClass = "MiscEquipment";
                // The unboxing cast needs a Point3d stored under LOCPT in the AT_EQP xdata.
                mInsertionPnt = (Point3d)XDataReader.ReadxDataProperty(xData, DEC_AP_CONST.AT_EQP_APP, DEC_AP_CONST.AT_EQP_APP_PROP_INSPOINT);
            }
            else
            {
                // The cast accepts a string or null, so a missing line number leaves LineNumber
                // null.
                mCompLineNumber = (string)XDataReader.ReadxDataProperty(xData, "AT_PROJCOMP", "LINENUMBER");
            }
        }

        public Dictionary<string, object> P3DLineProps
        {
            get
            {
                // A null result from GetMappedProps is not cached, so it is recomputed on the next
                // access.
                if (mP3DLineProps == null)
                {
                    mP3DLineProps = CompPropsCollection.GetMappedProps(mXData, "LineNumber");
                }
                return mP3DLineProps;
            }
        }

        public Dictionary<string, object> P3DProps
        {
            get
            {
                if (mP3DMappedProps == null)
                {
                    // The mapping key is the component type, so Piping, Equipment, Nozzle and
                    // Structural components can each map to a different property set.
                    mP3DMappedProps = CompPropsCollection.GetMappedProps(mXData, mCompType);
                }
                return mP3DMappedProps;
            }
        }

        public object GetMProperty(string propName)
        {
            // TryGetValue leaves the out value null when the name is absent, so a missing property
            // returns null rather than throwing.
            object p3dAttValue = null;
            P3DProps.TryGetValue(propName, out p3dAttValue);
            return p3dAttValue;
        }

        public Dictionary<string, object> APProps
        {
            get
            {
                if (mSRProps == null)
                {
                    mSRProps = CompPropsCollection.ConvertXDatatoDict(mXData);
                }
                return mSRProps;
            }
        }

        /// <summary>
        /// Matches by substring anywhere in the name and case-sensitively, so both "SR_PIPE1" and
        /// "MY_SR_1" qualify but "sr_pipe1" does not.
        /// </summary>
        private static bool isGrpNameofInterest(Group group)
        {
            if (group.Name.Contains("PV_")) return true;
            if (group.Name.Contains(DEC_AP_CONST.SR_DATAPREFIX)) return true;
            if (group.Name.Contains(DEC_AP_CONST.AT_DATAPREFIX)) return true;
            return false;
        }
        //Return type of comp
        private static string GetCompType(DBObject ent)
        {
            string compType = string.Empty;
            try
            {
                if (ent.GetXDataForApplication(DEC_AP_CONST.AT_COMP_APP) != null)
                {
                    compType = DEC_AP_CONST.AT_PIPING;
                }
                else if (ent.GetXDataForApplication(DEC_AP_CONST.AT_EQP_APP) != null)
                {
                    compType = DEC_AP_CONST.AT_EQUIPMENT;
                    if (ent.GetXDataForApplication(DEC_AP_CONST.AT_NOZZLE_PORT_APP) != null)
                    {
                        compType = DEC_AP_CONST.AT_NOZZLE;
                    }
                }
                else if (ent.GetXDataForApplication(PSConst.KS_APPNAME) != null)
                {
                    compType = DEC_AP_CONST.AT_STRUCTURAL;
                }
            }
            catch (Exception e)
            {

            }
            return compType;
        }

        /// <summary>
        /// Re-reads the member ids from the active document's group dictionary each call; returns
        /// null if no group by this name exists or the entry is not a Group.
        /// </summary>
        public ObjectId[] GetObjectIds()
        {
            return GetObjectIdsByGroupName(mName);
        }

        private ObjectId[] GetObjectIdsByGroupName(string groupName)
        {
            ObjectId[] objectIDs = null;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var grp_dict = tr.GetObject(db.GroupDictionaryId, OpenMode.ForRead) as DBDictionary;
                if (grp_dict.Contains(groupName))
                {
                    ObjectId grpId = grp_dict.GetAt(groupName);

                    Group pl_Grp = tr.GetObject(grpId, OpenMode.ForRead) as Group;
                    if (pl_Grp != null)
                    {
                        objectIDs = pl_Grp.GetAllEntityIds();
                    }
                }
                // The transaction only reads, so committing it changes nothing in the drawing.
                tr.Commit();
            }
            return objectIDs;
        }

        /// <summary>
        /// Groups appear among an entity's persistent reactors; the loop does not stop at the first
        /// match, so when the entity sits in several qualifying groups the last one listed is
        /// returned.
        /// </summary>
        public static Group GetGroup(ObjectId objID, Database db, Transaction tr)
        {
            Group grp = null;
            if (objID != ObjectId.Null)
            {
                DBObject pl = tr.GetObject(objID, OpenMode.ForRead);
                ObjectIdCollection grp_collection = pl.GetPersistentReactorIds();
                foreach (ObjectId grp_Id in grp_collection)
                {
                    DBObject obj = tr.GetObject(grp_Id, OpenMode.ForRead);
                    if (obj is Group && isGrpNameofInterest((Group)obj))
                    {
                        grp = obj as Group;
                    }
                }
            }
            return grp;
        }

        /// <summary>
        /// Finds the qualifying group the same way as GetGroup, last match winning, then builds the
        /// record from that group's members; returns null for a null id, an entity in no qualifying
        /// group, or a group without a block reference carrying xdata.
        /// </summary>
        public static SR_CompGroup GetSRGrp(ObjectId objID, Database db, Transaction tr)
        {
            SR_CompGroup pvObject = null;
            if (objID != ObjectId.Null)
            {
                ObjectIdCollection grp_collection = tr.GetObject(objID, OpenMode.ForRead).GetPersistentReactorIds();
                Group grp= null;
                foreach (ObjectId grp_Id in grp_collection)
                {
                    DBObject obj = tr.GetObject(grp_Id, OpenMode.ForRead);
                    if (obj is Group && isGrpNameofInterest((Group)obj))
                    {
                       grp = obj as Group;
                    }
                }
                if (grp != null)
                {
                    string layer = null;
                    int colorIndex = 0;

                    var entityIds = grp.GetAllEntityIds();
                    // Member order matters: layer and color come from the latest non-block member
                    // seen before the block, so a block listed first gets a null layer and color
                    // 0. Each qualifying block replaces the previous result, so the last one wins.
                    foreach (ObjectId item in entityIds)
                    {
                        Entity ent = (Entity)tr.GetObject(item, OpenMode.ForRead);
                        // Uppercasing before an ordinal case-insensitive StartsWith gives the same
                        // result as the case-insensitive test alone; "AcDbBlockReference" matches,
                        // "AcDbLine" does not.
                        if (!ent.GetRXClass().Name.ToUpper().StartsWith(DEC_AP_CONST.AT_BLOCKREFERENCE.ToUpper(), StringComparison.OrdinalIgnoreCase))
                        {
                            layer = ent.Layer;
                            colorIndex = ent.ColorIndex;
                        }
                        else
                        {
                            var cmpType = GetCompType(ent);
                            // GetCompType never returns null, so a block with xdata of no known
                            // application still yields an object with an empty type; a block
                            // without xdata is skipped.
                            if (cmpType != null && ent.XData != null)
                            {
                                pvObject = new SR_CompGroup();
                                pvObject.Init(grp.Name, cmpType, ent.XData.AsArray(), layer, colorIndex);
                            }
                        }
                    }
                }
            }
            return pvObject;
        }

        /// <summary>
        /// Same member scan as the ObjectId overload but starting from a group already in hand; a
        /// null group yields null.
        /// </summary>
        public static SR_CompGroup GetSRGrp(Group eleGrp, Database db, Transaction tr)
        {
            SR_CompGroup pvObject = null;
            if (eleGrp != null)
            {
                string layer = null;
                int colorIndex = 0;

                var entityIds = eleGrp.GetAllEntityIds();
                foreach (ObjectId item in entityIds)
                {
                    Entity ent = (Entity)tr.GetObject(item, OpenMode.ForRead);
                    if (!ent.GetRXClass().Name.ToUpper().StartsWith(DEC_AP_CONST.AT_BLOCKREFERENCE.ToUpper(), StringComparison.OrdinalIgnoreCase))
                    {
                        layer = ent.Layer;
                        colorIndex = ent.ColorIndex;
                    }
                    else
                    {
                        var cmpType = GetCompType(ent);
                        if (cmpType != null && ent.XData != null)
                        {
                            pvObject = new SR_CompGroup();
                            pvObject.Init(eleGrp.Name, cmpType, ent.XData.AsArray(), layer, colorIndex);
                        }
                    }
                }
            }
            return pvObject;
        }

        //Get ElementGroup
        public static SR_CompGroup GetSRGrp(ObjectId objID)
        {
            SR_CompGroup pvObject = null;

            // Works on the active document rather than a caller's database and opens its own
            // transaction for the read.
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Transaction tr = doc.TransactionManager.StartTransaction();
            using (tr)
            {
                pvObject=GetSRGrp(objID, doc.Database, tr);
                // Aborting discards nothing, since nothing was written; the returned object keeps
                // only the xdata array, layer name and color read while the transaction was open,
                // not open database objects.
                tr.Abort();
            }

            return pvObject;
        }

        public static SR_CompGroup GetSRGrp(string grpName, Database db, Transaction tr)
        {
            // Opens the group dictionary without erased entries and even when on a locked layer;
            // the caller's transaction must still be active.
            DBDictionary dict = (DBDictionary)tr.GetObject(db.GroupDictionaryId, OpenMode.ForRead, false, true);
            ObjectId cpyGrpObId = dict.GetAt(grpName);

            // If the entry is not a Group the as-cast yields null and the result is null.
            return GetSRGrp(tr.GetObject(cpyGrpObId, OpenMode.ForRead) as Group, db, tr);
        }

        /// <summary>
        /// Expects xdata laid out as an application marker (1001) followed by pairs where a 1000
        /// string holding the property name is followed by the value item. For example with [1001
        /// AT_COMP, 1000 CLS, 1000 PIPE, 1001 AT_PTS] and CLS under AT_COMP it returns PIPE.
        /// Returns null when the application or name is not found.
        /// </summary>
        private static object ReadxDataProperty(TypedValue[] data, string appName, string propName)
        {
            foreach (TypedValue tv in data)
            {
                if (tv.TypeCode == (int)DxfCode.ExtendedDataRegAppName && tv.Value.ToString() == appName)
                {
                    // The scan stops at the next application marker, so a name missing under
                    // this application is not matched under a later one.
                    for (int idx = (Array.IndexOf(data, tv) + 1); idx < data.Length && data[idx].TypeCode != (int)DxfCode.ExtendedDataRegAppName; idx++)
                    {
                        TypedValue dataItem = data[idx];
                        if (dataItem.TypeCode == (int)DxfCode.ExtendedDataAsciiString && (idx + 1) < data.Length)
                        {
                            TypedValue pointItem = data[idx + 1];
                            if (dataItem.Value.ToString() == propName)
                            {
                                return pointItem.Value;
                            }
                        }
                    }
                }
            }
            return null;
        }

        public string APClass
        {
            get
            {
                return (string)ReadxDataProperty(mXData, DEC_AP_CONST.AT_COMP_APP, "CLS");
            }
        }

        public Point3d APOrigin
        {
            get
            {
                return (Point3d)ReadxDataProperty(mXData, DEC_AP_CONST.AT_COMP_APP, "ORG");
            }
        }

        public string APSpec
        {
            get
            {
                return (string)ReadxDataProperty(mXData, DEC_AP_CONST.AT_COMP_APP, "SPC");
            }
        }

        /// <summary>
        /// TryParse leaves 0 when the text is not an integer, so "12" gives 12 and "PIPE" gives 0;
        /// the entry must exist, since ToString is called on the read value.
        /// </summary>
        public int APShopField
        {
            get
            {
                int field = 0;
                int.TryParse(ReadxDataProperty(mXData, DEC_AP_CONST.AT_COMP_APP, "CLS").ToString(), out field);
                return field;
            }
        }

        /// <summary>
        /// Turns the semicolon list into application names by prefixing each entry, so "A;B"
        /// becomes AT_PORT_A and AT_PORT_B, ready to pass as portName to the GetAPPort methods.
        /// Returns null without the entry; an empty entry gives the single name AT_PORT_.
        /// </summary>
        public string[] APPorts
        {
            get
            {
                string[] ports = null;
                string portStr = (string)ReadxDataProperty(mXData, DEC_AP_CONST.AT_NOZZLE_PORT_APP, "AT_PORTS");
                if (portStr != null)
                {
                    ports = portStr.Split(';');
                    for (int idx = 0; idx < ports.Length; idx++)
                    {
                        ports[idx] = "AT_PORT_" + ports[idx];
                    }
                }
                return ports;
            }
        }

        /// <summary>
        /// returns Array of point names. for eg 'A;B' //'_PIPE' refers to 'A' Point value holds by 'AT_PIPE_A'.
        /// </summary>
        public string[] APSuppPnts
        {
            get
            {
                string[] pnts = null;
                string pntStr = (string)ReadxDataProperty(mXData, DEC_AP_CONST.AT_COMP_APP, "PTN");
                if (pntStr != null)
                {
                    // Uppercasing first makes "a;b" and "A;B" both return A and B.
                    pntStr = pntStr.ToUpper();
                    pnts = pntStr.Split(';');
                }
                return pnts;
            }
        }

        public Point3d GetAPPntLoc(string pntName)
        {
            return (Point3d)ReadxDataProperty(mXData, "AT_PTS", pntName);
        }

        public string GetAPPortSData(string portName, string propName)
        {
            return (string)ReadxDataProperty(mXData, portName, propName);
        }

        /// <summary>
        /// Returns 0 both when the entry is missing and when its text does not parse with
        /// current-culture rules, so a stored 0 cannot be told apart from absence.
        /// </summary>
        public double GetAPPortDData(string portName, string propName)
        {
            double ans = 0;
            object data =ReadxDataProperty(mXData, portName, propName);
            if (data != null)
            {
                double.TryParse(data.ToString(), out ans);
            }
            return ans;
        }

        public double GetAPDictDouble(string dictName, string propName)
        {
            double ans = 0;
            object data = ReadxDataProperty(mXData, dictName, propName);
            if (data != null)
            {
                double.TryParse(data.ToString(), out ans);
            }
            return ans;
        }

        /// <summary>
        /// Reads the entry twice; the value must be a string or the cast throws, and a missing
        /// entry returns null.
        /// </summary>
        public string GetAPDictStr(string dictName, string propName)
        {
            string ans = null;
            object data = ReadxDataProperty(mXData, dictName, propName);
            if (data != null)
            {
                ans = ((string)ReadxDataProperty(mXData, dictName, propName));
            }
            return ans;
        }

        /// <summary>
        /// Any failure, including a missing entry or a non-point value, returns Point3d.Origin, so
        /// a real point at the origin looks the same as no data.
        /// </summary>
        public Point3d GetAPPortP3DData(string portName, string propName)
        {
            Point3d data = Point3d.Origin;
            try
            {
                data =(Point3d)ReadxDataProperty(mXData, portName, propName);
            }
            catch
            {

            }
            return data;
        }
    }
}
