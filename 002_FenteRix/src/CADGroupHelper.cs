using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Text;

public static class CADGroupHelper
{
    private static readonly Random random = new Random();
    private const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

    public static ObjectId  InsertBlock(Database db, BlockTableRecord ms, Point3d insPt, string blockName, CompPropsCollection props)
    {
        ObjectId blockRefId = ObjectId.Null;
      
        // A null collection returns ObjectId.Null without starting a transaction, so callers must
        // test the returned id.
        if ( props == null )
        {
            return blockRefId;
        }


        // Nothing is committed if the block name is missing, so the caller gets ObjectId.Null and
        // the drawing is left unchanged.
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            // Open the block table for read
            BlockTable blockTable = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);

            // Check if the block table contains the specified block name
            if (blockTable.Has(blockName))
            {
                // Get the object ID of the block
                BlockTableRecord  btrBlock = (BlockTableRecord)tr.GetObject(blockTable[blockName], OpenMode.ForRead);

                // Insert the block as a block reference in the target block
                BlockReference  blockRef = new BlockReference(insPt, btrBlock.Id);
                // The reference must be appended and registered with the transaction before XData
                // and attributes are set on it.
                blockRefId = ms.AppendEntity(blockRef);
                tr.AddNewlyCreatedDBObject(blockRef, true);

                // Register each application the properties use and attach them as XData
                foreach (string appName in props.GetUniqueAppNames())
                    DEC_CADHelper.AddRegAppTableRecord(appName, db);
                using (ResultBuffer rBufDec = props.XData)
                {
                    blockRef.XData = rBufDec;
                }

                // Attach the custom data
                AttachDataAsAttribute(blockRef,Point3d.Origin, props, tr);

                // Commit the changes
                tr.Commit();

            }
        }
        return blockRefId;
    } 

    
    // Attach custom properties as attribute for searching, reporting purposes 

    private static void AttachDataAsAttribute( BlockReference blockRef, Point3d insPt, CompPropsCollection props, Transaction tr)
    {
        // Attributes are grouped by application name, so their order follows GetUniqueAppNames.
        if (props != null)
        {
            foreach (string appName in props.GetUniqueAppNames())
            {
                foreach (CompProps p in props.GetCompPropsByAppName(appName))
                {
                    // The definition is used only as a template for the reference and is never
                    // added to a block table record.
                    AttributeDefinition attrDef = new AttributeDefinition(
                        insPt,                  // Position
                        p.Value.ToString(),     // Default value
                        p.Name,                 // Tag
                        p.AppName,              // Prompt
                        ObjectId.Null           // SecondaryObjectId
                    );

                    AttributeReference attrRef = new AttributeReference();
                    // Applying the block transform places the attribute relative to the
                    // reference's position.
                    attrRef.SetAttributeFromBlock(attrDef, blockRef.BlockTransform);
                    attrRef.TextString = p.Value.ToString();
                    blockRef.AttributeCollection.AppendAttribute(attrRef);
                    tr.AddNewlyCreatedDBObject(attrRef, true);
                
                }
            
            }
        }
    }

    private static string GenerateRandomString(int length)
    {
        StringBuilder result = new StringBuilder(length);
        for (int i = 0; i < length; i++)
        {
            // Random.Next(36) gives an index from 0 to 35, so every character comes from the set.
            int index = random.Next(chars.Length);
            result.Append(chars[index]);
        }
        return result.ToString();
    }


    /// <summary>
    /// Eight characters from 36 symbols give about 2.8e12 codes, and nothing here checks for
    /// duplicates.
    /// </summary>
    public static string GetNewGroupCode()
    {
        return GenerateRandomString(8);
    }

}
