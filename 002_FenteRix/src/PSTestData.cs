/*
 * Returns two fixed listings of entity properties as verbatim strings, one for a bolt and one for
 * a beam shape. Both hold Origin, Xaxis and Yaxis lines in the form that KS_CompMatrix's patterns
 * match. For the bolt, X (0,-1,0) crossed with Y (0,0,1) gives a Z axis of (-1,0,0). The shape
 * listing also holds cut planes, outline vertices with bulges, a length and a midline.
 */
using Autodesk.AutoCAD.Geometry;
using System;

public static class PSTestData
{
    /// <summary>
    /// Returns a test data for a PS Bolt
    /// </summary>
    /// <returns>Test data for PS Bolt</returns>
    public static string BoltTestData()
    {
        // The verbatim text starts with a line break, and each doubled quote becomes one quote
        // character. The regex matches search anywhere in the string, so the leading whitespace
        // and header lines do not stop parsing.
        return
@"
KS_BOLT   Layer: ""PS_BOLT""
          Space: Model space
          Color: 4 (cyan)    Linetype: ""BYLAYER""
          Handle = d74
          Group = CB4
Coordinates of Object Entity Coordinate System
Origin   X= 2013.9500 Y=  427.3000 Z= 2785.0000 
Xaxis    X=    0.0000 Y=   -1.0000 Z=    0.0000 
Yaxis    X=    0.0000 Y=    0.0000 Z=    1.0000 
VersionIndex = 0 
Boltlen=60.000000 
Bezeichnung =M20 x 60 8.8/S";
    }

    /// <summary>
    /// Returns a test data for a PS Shape
    /// </summary>
    /// <returns>Test data for PS Shape</returns>
    public static string TestPSShape()
    {
        //Use ?INSERT KEY ?INSERT Shape in the PSTile and paste the text from ?PRINTWINDOW
        //on the same command line
        string data =
@"
    KS_SHAPE  Layer: ""PS_SHAPE""
                            Space: Model space
                   Color: 3 (green)    Linetype: ""BYLAYER""
                   Handle = 2a7
                   Group = 2A7
Coordinates of Object Entity Coordinate System
Origin   X=  164.0000 Y= 4000.0000 Z= 6000.0000
Xaxis    X=    0.0000 Y=    1.0000 Z=    0.0000
Yaxis    X=    0.0000 Y=    0.0000 Z=    1.0000
Mainpart of Group 2A7 Id=0
GroupFamilyclass        =Beams
Number of Logical Links 2
Link 0   Target->26C  Type=11
Index =0  Connections=1 Bolts=11
Link 1   Target->26D  Type=11
Index =1  Connections=1 Bolts=11
VersionIndex = 0
Name of Part            =410UB54
PositionNumber          ={B}
PartOrigin              =-1
Familyclass             =Beams
Displayclass            =Beams
Areaclass               =Beams
Number of CutPlanes     =2
CutPlane No. 1
Point on CutPlane
         X=  164.0000 Y= 4000.0000 Z= 5798.5000 Flag=0
NormalVector of Cutplane
         X=   -1.0000 Y=    0.0000 Z=    0.0000
CutPlane No. 2
Point on CutPlane
         X= 3836.0000 Y= 4000.0000 Z= 5798.5000 Flag=0
NormalVector of Cutplane
         X=    1.0000 Y=    0.0000 Z=    0.0000
Katalog      = AUSTRALIA.AS_UB
Key          = 410UB54
Name         = 410UB54
DimSystem   = Metric
GravityX     =   89.0000 GravityY =  201.5000
Med  Res PolyCount=1
Med   Nr=0 X=-89.000000 Y=-201.500000 Bulge=0.000000
Med   Nr=1 X=89.000000 Y=-201.500000 Bulge=0.000000
Med   Nr=2 X=89.000000 Y=-190.600000 Bulge=0.000000
Med   Nr=3 X=15.200000 Y=-190.600000 Bulge=-0.414214
Med   Nr=4 X=3.800000 Y=-179.200000 Bulge=0.000000
Med   Nr=5 X=3.800000 Y=179.200000 Bulge=-0.414214
Med   Nr=6 X=15.200000 Y=190.600000 Bulge=0.000000
Med   Nr=7 X=89.000000 Y=190.600000 Bulge=0.000000
Med   Nr=8 X=89.000000 Y=201.500000 Bulge=0.000000
Med   Nr=9 X=-89.000000 Y=201.500000 Bulge=0.000000
Med   Nr=10 X=-89.000000 Y=190.600000 Bulge=0.000000
Med   Nr=11 X=-15.200000 Y=190.600000 Bulge=-0.414214
Med   Nr=12 X=-3.800000 Y=179.200000 Bulge=0.000000
Med   Nr=13 X=-3.800000 Y=-179.200000 Bulge=-0.414214
Med   Nr=14 X=-15.200000 Y=-190.600000 Bulge=0.000000
Med   Nr=15 X=-89.000000 Y=-190.600000 Bulge=0.000000
Med   Nr=16 X=-89.000000 Y=-201.500000 Bulge=0.000000
Shapelen     = 3672.0000
MidLine from =  164.0000, 4000.0000, 5798.5000
          to = 3836.0000, 4000.0000, 5798.5000
InsertX      =    0.0000 InsertY= -201.5000";
        // In the shape text, vertices 0 and 16 share the point (-89,-201.5), which closes the
        // outline. Shapelen 3672 equals the midline run from X 164 to X 3836. A bulge of -0.414214
        // is the negated tangent of 22.5 degrees, which makes a clockwise quarter arc.
        return data;
    }
}
