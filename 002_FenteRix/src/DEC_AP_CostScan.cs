/*
 * Counts AutoPlant objects in the active drawing for a cost calculator, in two passes under one
 * transaction. Groups accepted by DEC_CADHelper.isAutoPlantGrp are counted first, and the member
 * ids of each such group go into a shared set. The model space pass then counts only block
 * references and AT_ entities that are not in that set, and reports them under NoGroup. The group
 * pass must run first, or grouped members would be counted a second time as loose entities.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using FenteRix;
using System;
using System.Collections.Generic;

public static class DEC_AP_CostScan
{
    public static ConCostCalculatror CalcAPCost(ConCostCalculatror oCostCal)
    {
        var doc = Application.DocumentManager.MdiActiveDocument;
        Database db = doc.Database;

        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            var countedByGroup = new HashSet<ObjectId>();

            ScanAutoPlantGroups(db, tr, oCostCal, countedByGroup);
            ScanLooseAutoPlantEntities(db, tr, oCostCal, countedByGroup);

            tr.Commit();
        }

        return oCostCal;
    }

    private static void ScanAutoPlantGroups(Database db, Transaction tr, ConCostCalculatror oCostCal, HashSet<ObjectId> countedByGroup)
    {
        DBDictionary oGrpDict = (DBDictionary)tr.GetObject(db.GroupDictionaryId, OpenMode.ForRead);
        foreach (DBDictionaryEntry entry in oGrpDict)
        {
            ObjectId objId = entry.Value;
            if (objId.IsNull || !objId.IsValid) continue;

            Group grp = tr.GetObject(objId, OpenMode.ForRead) as Group;
            if (grp == null) continue;
            if (!DEC_CADHelper.isAutoPlantGrp(grp)) continue;

            // Members are recorded before the count is attempted, so even a group whose count
            // fails keeps its members out of the loose total.
            AccumulateGroupObjectIds(grp, countedByGroup);

            int counter;
            string gName;

            if (FenteRix.DEC_AP_Group.CountEntities(grp, entry.Key, db, tr, out gName, out counter))
            {
                oCostCal.AddConverted(gName, counter + 1); //include itself
            }
            else
            {
                // gName can still be passed here because CountEntities must assign its out
                // arguments on both outcomes.
                oCostCal.AddFailed(gName);
            }
        }
    }

    private static void ScanLooseAutoPlantEntities(Database db, Transaction tr, ConCostCalculatror oCostCal, HashSet<ObjectId> countedByGroup)
    {
        BlockTable oBt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
        // Only model space is walked, so entities in layouts or block definitions are never
        // counted as loose.
        BlockTableRecord oBtr = (BlockTableRecord)tr.GetObject(oBt[BlockTableRecord.ModelSpace], OpenMode.ForRead);

        int looseCount = 0;

        foreach (ObjectId objId in oBtr)
        {
            if (objId.IsNull || !objId.IsValid) continue;
            if (countedByGroup.Contains(objId)) continue;

            Entity ent = tr.GetObject(objId, OpenMode.ForRead, false) as Entity;
            if (ent == null) continue;
            if (!IsAutoPlantEntity(ent)) continue;

            looseCount++;
        }

        // With nothing loose, no NoGroup entry is added at all, rather than one with a count of
        // zero.
        if (looseCount > 0)
        {
            oCostCal.AddConverted("NoGroup", looseCount);
        }
    }

    private static void AccumulateGroupObjectIds(Group grp, HashSet<ObjectId> set)
    {
        // If reading the member ids throws, the ids already added stay in the set and the group
        // scan goes on.
        try
        {
            ObjectId[] ids = grp.GetAllEntityIds();
            if (ids == null) return;

            foreach (var id in ids)
            {
                if (!id.IsNull && id.IsValid)
                    set.Add(id);
            }
        }
        catch
        {
            // 某些情況 group entity 可能被刪除或無法讀取，略過即可
        }
    }

    private static bool IsAutoPlantEntity(Entity ent)
    {
        // Class names are compared by prefix, so every block reference counts whatever block it
        // inserts, as does any class whose name starts with AT_; for example AcDbBlockReference
        // upper-cases to ACDBBLOCKREFERENCE and matches.
        string cls = ent.GetRXClass().Name.ToUpper();

        if (cls.StartsWith("ACDBBLOCKREFERENCE", StringComparison.OrdinalIgnoreCase))
            return true;

        if (cls.StartsWith("AT_", StringComparison.OrdinalIgnoreCase))
            return true;

        return false;
    }
}
