/*
 * Declares the contract for a component read from an AutoCAD entity, redrawn into a database and
 * exported as SR graphics.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

public interface IAPBaseCEntity
{
    string APType { get;}
    int ColorIndex { get; }
    string LayerName { get; }
    string DebugClassData { get; }
    int Initialize(Entity ent);
    ObjectIdCollection DrawMe(Database db);
    SyleVia.IFCManager.SR_Graphic GetSRGraphics();
}
