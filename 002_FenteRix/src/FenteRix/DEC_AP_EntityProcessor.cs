using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using static FenteRix.Logger;
using SolidReviveCADPlugin;

namespace FenteRix;

/// <summary>
/// Both entry points convert ungrouped model-space entities whose class names are known. The first
/// reports through the editor, the second through GLogger with counts.
/// </summary>
public class DEC_AP_EntityProcessor
{
    /// <summary>
    /// Converts all Architectural entities that are not part of groups into their 3D equivalents.
    /// Processes unclipped Architectural entities individually rather than as group members.
    /// </summary>
    public static void ConvertUnGroupedAPEntities1(Document doc, Database db, Transaction tr)
    {
        // This one try covers the whole run. The first exception stops the loop before the erase
        // pass, so no original is erased, and the message goes to the editor rather than the log.
        try
        {
            // Get the Model Space block table record
            BlockTable blockTable = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            BlockTableRecord modelSpace = (BlockTableRecord)tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead);

            List<ObjectId> entitiesToDelete = new List<ObjectId>();

            foreach (ObjectId objId in modelSpace)
            {
                Entity entity = (Entity)tr.GetObject(objId, OpenMode.ForRead);

                // Skip entities that are part of groups
                if (IsEntityPartOfGroup(entity))
                    continue;

                // Apply conversion logic based on entity type
                IAPBaseCEntity convertedEntity = ApplyConversion(entity);

                if (convertedEntity != null && convertedEntity.DrawMe(db).Count > 0)
                {
                    // Mark the original entity for deletion if conversion succeeds
                    entitiesToDelete.Add(objId);
                }
            }

            // Delete the converted entities after iteration to avoid in-place modification issues
            foreach (ObjectId objId in entitiesToDelete)
            {
                Entity entity = (Entity)tr.GetObject(objId, OpenMode.ForWrite);
                entity.Erase();
            }

            doc.Editor.WriteMessage("\nConversion of ungrouped entities completed successfully.");
        }
        catch (Exception ex)
        {
            doc.Editor.WriteMessage("\nError during conversion: " + ex.Message);
        }
    }


    /// <summary>
    /// Converts all Architectural entities that are not part of groups into their 3D equivalents.
    /// Processes unclipped Architectural entities individually rather than as group members.
    /// Uses GLogger for comprehensive error logging and deletion tracking.
    /// </summary>
    public static void ConvertUnGroupedAPEntities(Document doc, Database db, Transaction tr)
    {
        string methodName = "ConvertUnGroupedAPEntities";

        try
        {
            // Get the Model Space block table record
            BlockTable blockTable = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            BlockTableRecord modelSpace = (BlockTableRecord)tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead);

            List<ObjectId> entitiesToDelete = new List<ObjectId>();
            int conversionCount = 0;
            int errorCount = 0;

            foreach (ObjectId objId in modelSpace)
            {
                // A failure on one entity, including a failed cast of a non-Entity object, is
                // counted and logged here, so the rest of model space is still processed.
                try
                {
                    Entity entity = (Entity)tr.GetObject(objId, OpenMode.ForRead);

                    // Skip entities that are part of groups
                    if (IsEntityPartOfGroup(entity))
                        continue;

                    // Apply conversion logic based on entity type
                    IAPBaseCEntity convertedEntity = ApplyConversion(entity);

                    // The original is queued for erasure only when a converter exists and DrawMe
                    // drew something. Nothing drawn leaves the original in place and is not
                    // counted as an error.
                    if (convertedEntity != null && convertedEntity.DrawMe(db).Count > 0)
                    {
                        // Mark the original entity for deletion if conversion succeeds
                        entitiesToDelete.Add(objId);
                        conversionCount++;
                    }
                }
                catch (Exception entityEx)
                {
                    errorCount++;
                    // Log specific entity-level errors but continue processing other entities
                    GLogger.LogError($"[{methodName}] Warning: Skipping entity {objId} due to error: {entityEx.Message}");
                }
            }

            // Delete the converted entities after iteration to avoid in-place modification issues
            int deletionCount = 0;
            int deletionErrorCount = 0;

            foreach (ObjectId objId in entitiesToDelete)
            {
                // Each erase failure is caught separately. The original then stays in the drawing,
                // so deletionCount can be lower than conversionCount.
                try
                {
                    Entity entity = (Entity)tr.GetObject(objId, OpenMode.ForWrite);
                    // The erase runs in the caller's transaction. Committing or aborting it, which
                    // this method never does, decides whether the erasure is kept.
                    entity.Erase();
                    deletionCount++;
                }
                catch (Exception deleteEx)
                {
                    deletionErrorCount++;
                    GLogger.LogError($"[{methodName}] Error deleting entity {objId}: {deleteEx.Message}");
                }
            }

            GLogger.LogInformation($"[{methodName}] Conversion completed. {conversionCount} entities converted, {deletionCount} entities deleted.");

            if (errorCount > 0)
            {
                GLogger.LogInformation($"[{methodName}] {errorCount} entities were skipped due to errors.");
            }

            if (deletionErrorCount > 0)
            {
                GLogger.LogInformation($"[{methodName}] {deletionErrorCount} entities could not be deleted.");
            }
        }
        catch (Exception ex)
        {
            // This catch only fires for failures outside the per-entity handlers, such as opening
            // the block table or model space.
            GLogger.LogError($"[{methodName}] Critical Error during conversion: {ex.Message}");
        }
    }

    private static bool IsEntityPartOfGroup(Entity entity)
    {
        // A group holds its members through persistent reactors, so a grouped entity has the
        // group among its reactors.
        // The transaction only reads. Returning inside the using block disposes it without a
        // commit.
        using (Transaction tr = entity.Database.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in entity.GetPersistentReactorIds())
            {
                if (tr.GetObject(id, OpenMode.ForRead) is Group)
                    return true;
            }
        }
        return false;
    }

    private static IAPBaseCEntity ApplyConversion(Entity entity)
    {
        // The class name is upper-cased, so the match is case-insensitive. Any class not listed
        // leaves the result null, and the caller skips that entity without changing it.
        string entityType = entity.GetRXClass().Name.ToUpper();

        IAPBaseCEntity convertedEntity = CreateConverter(entityType);

        // Initialize runs only when a converter was created, so it always receives an entity of
        // the matching class.
        if(convertedEntity != null)
            convertedEntity.Initialize(entity);

        return convertedEntity;
    }

    /// <summary>
    /// Maps an upper-cased AT_ class name to its converter; any other name yields null.
    /// </summary>
    internal static IAPBaseCEntity CreateConverter(string entityType)
    {
        IAPBaseCEntity convertedEntity = null;

        switch (entityType)
        {
            case "AT_CYLINDER":
                convertedEntity = new DEC_AP_Cylinder();
                break;
            case "AT_TORUS":
                convertedEntity = new DEC_AP_Torus();
                break;
            case "AT_CONE":
                convertedEntity = new DEC_AP_Cone();
                break;
            case "AT_BOX":
                convertedEntity = new DEC_AP_Box();
                break;
            case "AT_SPHERE":
                convertedEntity = new DEC_AP_Sphere();
                break;
            case "AT_DOME":
                convertedEntity = new DEC_AP_Dome();
                break;
            case "AT_BOLT":
                convertedEntity = new PVCBolt();
                break;
            case "AT_DUCT":
                convertedEntity = new DEC_AP_Duct();
                break;
            case "AT_EXTRUDED":
                convertedEntity = new DEC_AP_Extrude();
                break;
            case "AT_REPAD":
                convertedEntity = new DEC_AP_Repad();
                break;
            case "AT_REVOLVED":
                convertedEntity = new DEC_AP_Revolve();
                break;
            case "AT_MITEREDCYLINDER":
                convertedEntity = new DEC_AP_MiteredCylinder();
                break;
            case "AT_RTORUS":
                convertedEntity = new DEC_AP_RTorus();
                break;
            case "AT_SQ2RD":
                convertedEntity = new DEC_AP_SQ2RD();
                break;
        }

        return convertedEntity;
    }

}
