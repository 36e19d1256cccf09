/*
 * Turns imported component groups, described by their AutoCAD xdata, into Plant 3D piping objects.
 * DrawComp picks a draw method from the component's STB or CLS class text. Each draw method reads
 * size, spec, position and directions from the xdata, selects a matching spec part, builds a pipe,
 * inline asset or connector and adds it to the drawing database; DrawComp then records the new id
 * and copies the group's properties onto it. Size, spec name and the group being drawn sit in
 * static fields that SetSpecInfo, FetchSpecPart and AddObjectToDatabase read and rewrite, so
 * components are drawn one at a time. Welds and gaskets register joints in the connectivity
 * builder as they are drawn, and EstablishConnectivity later links each joint to the parts mapped
 * for its two sides.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.ProcessPower.PnP3dObjects;
using Autodesk.ProcessPower.PartsRepository;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;

namespace FenteRix
{
    public partial class Plant3DParts
    {
        /// <summary>
        /// Holds group-name-to-id mappings and the weld and gasket joints gathered while drawing;
        /// EstablishConnectivity reads both.
        /// </summary>
        static ConnectivityBuilder mConnBuilder;
        /// <summary>
        /// Spec used by FetchSpecPart whenever the spec named in the xdata has no part of the
        /// requested type.
        /// </summary>
        private const string DEFAULT_SPEC = "CS300";

        /// <summary>
        /// Per-component state shared by the draw methods: SetSpecInfo fills size and spec before
        /// each lookup, FetchSpecPart may rewrite them, and the connector and weld builders read
        /// them afterwards, so these values belong to the most recently prepared component.
        /// </summary>
        private static NominalDiameter mND;
        private static string mSpecName;
        /// <summary>
        /// Group being drawn; AddObjectToDatabase takes its color and layer from here, so a draw
        /// method called directly sees whatever group was set last.
        /// </summary>
        private static SR_CompGroup mCurrentGrp;

        /// <summary>
        /// Must run before DrawComp, DrawP3DButtWeld, DrawP3DGasket or EstablishConnectivity, which
        /// all use the builder; calling it again replaces the builder with an empty one and drops
        /// everything gathered so far.
        /// </summary>
        public static void Initialize()
        {
            mConnBuilder = new ConnectivityBuilder();
        }

        private static NominalDiameter NomDiameter
        {
            get { return mND; }
        }

        private static string SpecName
        {
            get { return mSpecName; }
            set { mSpecName = value; }
        }

        private static SR_CompGroup CurrentDGroup
        {
            get { return mCurrentGrp; }
            set { mCurrentGrp = value; }
        }

        /// <summary>
        /// Replaces size and spec together. The unit argument matters because FetchSpecPart
        /// compares only the numeric value and, on a match, calls this again with the spec part's
        /// own units.
        /// </summary>
        private static void SetSpecInfo(string specName, double nd, string unit)
        {
            mND = new NominalDiameter(unit, nd);
            mSpecName = specName;
        }

        /// <summary>
        /// Routes one group to a draw method and returns the new object's id, or Null when nothing
        /// was drawn. bDelOld is false only for equipment; nozzles, supports, unknown class text
        /// and part names with no branch here, such as BoltSet, return Null with bDelOld still
        /// true. The part-name tests are separate ifs, but GetP3DPartName returns a single name, so
        /// at most one draw method runs.
        /// </summary>
        public static ObjectId DrawComp(SR_CompGroup srGrp, out bool bDelOld)
        {
            var deccompid = ObjectId.Null;
            var xData = srGrp.XData;
            // Set before any draw call because AddObjectToDatabase reads the color and layer from
            // it.
            CurrentDGroup = srGrp;
            bDelOld = true;

            if(srGrp.CompType == "Nozzle")
                return deccompid;

            if (srGrp.CompType == "Equipment")
            {
                // Equipment is converted by Plant3DEquipment instead and skips the mapping and
                // line relation; SetProperties returns early if the conversion gave Null.
                bDelOld = false;
                deccompid = Plant3DEquipment.EquipmentConvert(srGrp);
                SetProperties(deccompid, srGrp);
                return deccompid;
            }

            var pname = GetP3DPartName(xData);

            if (pname == null)
                return deccompid;

            if (pname == "Pipe")
            {
                deccompid = DrawP3DPipe(srGrp);
            }

            if (pname == "Flange")
            {
                deccompid = DrawP3DFlange(srGrp);
            }

            if (pname == "Valve")
            {
                deccompid = DrawP3DValve(srGrp);
            }

            // Gasket class text maps to the joint name Flanged, so gaskets are drawn as flanged
            // connectors.
            if (pname == "Flanged")
            {
                deccompid = DrawP3DGasket(srGrp);
            }

            if (pname == "Buttweld")
            {
                deccompid = DrawP3DButtWeld(srGrp);
            }

            if (pname == "ElbowPart")
            {
                deccompid = DrawP3DElbow(srGrp);
            }

            if (pname == "Tee")
            {
                deccompid = DrawP3DTee(srGrp);
            }

            if (pname == "Reducer")
            {
                deccompid = DrawP3DReducer(srGrp);
            }

            // Only parts that were actually added are mapped by group name, which is what
            // ConnectivityBuilder.GetP3DID looks up during EstablishConnectivity; only they get
            // properties and a line relation.
            if (deccompid != ObjectId.Null)
            {
                mConnBuilder.AddMapping(srGrp.Name, deccompid);
                SetProperties(deccompid, srGrp);
                Plant3DProjObj.CreateLineRelation(deccompid, srGrp);
            }

            return deccompid;
        }

        /// <summary>
        /// Writes every key and value of the group's P3DProps to the part through the data links
        /// manager in one call, values converted with ToString. Any exception ends the write with
        /// no message; a null value fails inside the loop, before anything is sent.
        /// </summary>
        public static void SetProperties(ObjectId compID, SR_CompGroup decGroup)
        {
            if (compID == ObjectId.Null)
                return;

            try
            {
                var dlm = Plant3DObjects.DLM;
                var strColl = new StringCollection();
                var strValues = new StringCollection();
                foreach (var item in decGroup.P3DProps)
                {
                    strColl.Add(item.Key);
                    strValues.Add(item.Value.ToString());
                }
                dlm.SetProperties(compID, strColl, strValues);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Builds a butt-weld connector at the component origin, oriented by the xdata X and Y
        /// directions. The weld sub-part comes from FetchConnectorSpecParts, which builds it from
        /// the current size and spec without a catalogue lookup. The new id is registered as a
        /// Buttweld joint for EstablishConnectivity.
        /// </summary>
        public static ObjectId DrawP3DButtWeld(SR_CompGroup decGroup)
        {
            var deccompid = ObjectId.Null;
            var xData = decGroup.XData;

            double nd = GetNDFrmXData(xData);
            // Must run before NomDiameter is read below; it resets the size to this component's
            // value in the project's ND units.
            SetSpecInfo(GetSpecFrmXData(xData), nd, Plant3DObjects.NDUnits);
            var decPtOrg = GetCompOrigin(xData);
            var decXdir = GetCompXDir(xData);
            var decYdir = GetCompYDir(xData);

            var propNames = new StringCollection();
            var propVals = new StringCollection();

            propNames.Add("NominalDiameter");
            propVals.Add(NomDiameter.ToString());

            var pspColl = FetchConnectorSpecParts("Buttweld", propNames, propVals);
            if (pspColl == null)
                return deccompid;

            var p3dConnector = CreateConnector(pspColl);
            p3dConnector.Position = decPtOrg;
            p3dConnector.SetOrientation(decXdir, decYdir);

            // Connectors are added by joint name and sub-part collection, so no spec part is
            // passed.
            deccompid = AddObjectToDatabase(null, p3dConnector, "Buttweld", pspColl);
            mConnBuilder.AddJoint(decGroup, deccompid, "Buttweld");

            return deccompid;
        }

        /// <summary>
        /// Draws a gasket as a flanged connector. Size, facing and pressure class select a gasket
        /// and, only when a gasket is found, a bolt set; both become sub-parts. With no gasket the
        /// lookup returns null and nothing is drawn. The id is recorded as a Flanged joint for
        /// EstablishConnectivity.
        /// </summary>
        public static ObjectId DrawP3DGasket(SR_CompGroup decGroup)
        {
            var deccompid = ObjectId.Null;
            var xData = decGroup.XData;

            double nd = GetNDFrmXData(xData);
            SetSpecInfo(GetSpecFrmXData(xData), nd, Plant3DObjects.NDUnits);
            string facing = GetFacing(xData);
            // The rating keeps digits only, e.g. 300# becomes 300, so it can be compared as
            // PressureClass.
            string rating = GetRating(xData);
            var decPtOrg = GetCompOrigin(xData);
            var decXdir = GetCompXDir(xData);
            var decYdir = GetCompYDir(xData);

            var propNames = new StringCollection();
            var propVals = new StringCollection();

            propNames.Add("NominalDiameter");
            propVals.Add(NomDiameter.ToString());
            propNames.Add("Facing");
            propVals.Add(facing);
            propNames.Add("PressureClass");
            propVals.Add(rating);

            var pspColl = FetchConnectorSpecParts("Flanged", propNames, propVals);
            if (pspColl == null)
                return deccompid;

            var p3dConnector = CreateConnector(pspColl);
            p3dConnector.Position = decPtOrg;
            p3dConnector.SetOrientation(decXdir, decYdir);

            deccompid = AddObjectToDatabase(null, p3dConnector, "Flanged", pspColl);
            mConnBuilder.AddJoint(decGroup, deccompid, "Flanged");

            return deccompid;
        }

        /// <summary>
        /// Places a bolt set as an inline asset, using BOLT_DIA as the size; that entry is cast
        /// straight to double, so it must be stored as a real. Orientation uses the unit X
        /// direction and the unit normal of the X-Y plane. No joint or mapping is recorded here.
        /// </summary>
        public static ObjectId DrawP3DBolt(SR_CompGroup decGroup)
        {
            var deccompid = ObjectId.Null;
            var xData = decGroup.XData;

            double dia = GetBoltDiaFrmXData(xData); SetSpecInfo(GetSpecFrmXData(xData), dia, Plant3DObjects.NDUnits);
            var pointOrigin = GetCompOrigin(xData);
            var xDir = GetCompXDir(xData);
            var yDir = GetCompYDir(xData);
            string facing = GetFacing(xData);
            string rating = GetRating(xData);

            var propNames = new StringCollection();
            var propVals = new StringCollection();

            propNames.Add("NominalDiameter");
            propVals.Add(NomDiameter.ToString());
            propNames.Add("Facing");
            propVals.Add(facing);
            propNames.Add("PressureClass");
            propVals.Add(rating);

            SpecPart prt = FetchSpecPart("BoltSet", propNames, propVals);
            if (prt == null)
                return deccompid;

            ObjectId symbolId = Plant3DObjects.CM.GetSymbol(prt, Plant3DObjects.DB);

            PipeInlineAsset inlineAsset = new PipeInlineAsset();
            inlineAsset.SymbolId = symbolId;

            // Set position of the part
            inlineAsset.Position = pointOrigin;

            Vector3d tempXDir = xDir.GetNormal();
            Vector3d tempYDir = yDir.GetNormal();
            // X cross Y gives the plane normal, e.g. X=(1,0,0) and Y=(0,1,0) give (0,0,1).
            Vector3d dirAsset = tempXDir.CrossProduct(tempYDir);
            dirAsset = dirAsset.GetNormal();
            inlineAsset.SetOrientation(tempXDir, dirAsset);

            deccompid = AddObjectToDatabase(prt, inlineAsset, string.Empty, null);
            return deccompid;
        }

        /// <summary>
        /// Draws a straight pipe between the locations of ports 1 and 2, with its outer diameter
        /// taken from the selected pipe spec part. A missing port location makes the Point3d cast
        /// throw, because ReadxDataProperty returns null.
        /// </summary>
        public static ObjectId DrawP3DPipe(SR_CompGroup decGroup)
        {
            var deccompid = ObjectId.Null;
            var xData = decGroup.XData;

            double nd = GetNDFrmXData(xData);
            SetSpecInfo(GetSpecFrmXData(xData), nd, Plant3DObjects.NDUnits);

            var pt1 = GetPortLocation(xData, 1);
            var pt2 = GetPortLocation(xData, 2);

            var propNames = new StringCollection();
            var propVals = new StringCollection();

            propNames.Add("NominalDiameter");
            propVals.Add(NomDiameter.ToString());

            var prt = FetchSpecPart("Pipe", propNames, propVals);
            if (prt == null)
                return deccompid;

            // OuterDiameter is set in drawing units, so the spec's outer diameter is converted
            // first.
            var pipe = new Pipe
            {
                StartPoint = pt1,
                EndPoint = pt2,
                OuterDiameter = getODinDwgUnits(prt)
            };

            deccompid = AddObjectToDatabase(prt, pipe, string.Empty, null);

            return deccompid;
        }

        /// <summary>
        /// Reads MatchingPipeOd, which must be a boxed double or the cast throws, and converts it
        /// from the spec part's size units to the drawing units.
        /// </summary>
        static double getODinDwgUnits(SpecPart sp)
        {
            var odInSpecUnits = (double)sp.PropValue("MatchingPipeOd");
            var specUnits = sp.NominalDiameter.Units;
            var dwgUnits = Plant3DObjects.DWGUnits;

            return SRUnitConverter.getValueinOutUnits(odInSpecUnits, specUnits, dwgUnits);
        }

        /// <summary>
        /// Places a flange inline asset at the component origin, using the xdata X and Y directions
        /// as given without normalising them, after a lookup filtered by size, facing and pressure
        /// class.
        /// </summary>
        public static ObjectId DrawP3DFlange(SR_CompGroup decGroup)
        {
            var deccompid = ObjectId.Null;
            var xData = decGroup.XData;

            double nd = GetNDFrmXData(xData);
            string spName = GetSpecFrmXData(xData);
            string facing = GetFacing(xData);
            string rating = GetRating(xData);
            SetSpecInfo(spName, nd, Plant3DObjects.NDUnits);

            var propNames = new StringCollection();
            var propVals = new StringCollection();

            propNames.Add("NominalDiameter");
            propVals.Add(NomDiameter.ToString());
            propNames.Add("Facing");
            propVals.Add(facing);
            propNames.Add("PressureClass");
            propVals.Add(rating);

            SpecPart prt = FetchSpecPart("Flange", propNames, propVals);
            if (prt == null)
                return deccompid;

            ObjectId symbolId = Plant3DObjects.CM.GetSymbol(prt, Plant3DObjects.DB);
            var pointOrigin = GetCompOrigin(xData);
            var xDir = GetCompXDir(xData);
            var yDir = GetCompYDir(xData);

            PipeInlineAsset inlineAsset = CreateInlineAsset();

            inlineAsset.Position = pointOrigin;
            inlineAsset.Position = pointOrigin;
            inlineAsset.SetOrientation(xDir, yDir);
            inlineAsset.SymbolId = symbolId;

            deccompid = AddObjectToDatabase(prt, inlineAsset, string.Empty, null);
            return deccompid;
        }

        /// <summary>
        /// Places a valve at the component origin with the xdata X and Y directions. Only size
        /// filters the lookup, so the first row the reader returns with matching type and size is
        /// used.
        /// </summary>
        public static ObjectId DrawP3DValve(SR_CompGroup decGroup)
        {
            var deccompid = ObjectId.Null;
            var xData = decGroup.XData;

            double nd = GetNDFrmXData(xData);
            string spName = GetSpecFrmXData(xData);
            double compLen = GetCompLenFrmXData(xData);
            SetSpecInfo(spName, nd, Plant3DObjects.NDUnits);

            var pointOrigin = GetCompOrigin(xData);
            var xDir = GetCompXDir(xData);
            var yDir = GetCompYDir(xData);

            var propNames = new StringCollection();
            var propVals = new StringCollection();

            propNames.Add("NominalDiameter");
            propVals.Add(NomDiameter.ToString());

            SpecPart prt = FetchSpecPart("Valve", propNames, propVals);
            if (prt == null)
                return deccompid;

            ObjectId symbolId = Plant3DObjects.CM.GetSymbol(prt, Plant3DObjects.DB);

            PipeInlineAsset inlineAsset = CreateInlineAsset();

            inlineAsset.Position = pointOrigin;
            inlineAsset.SetOrientation(xDir, yDir);
            inlineAsset.SymbolId = symbolId;

            deccompid = AddObjectToDatabase(prt, inlineAsset, string.Empty, null);

            return deccompid;
        }

        /// <summary>
        /// Places an elbow at the AT_PTS CP point rather than the origin. Its orientation uses the
        /// Y direction and the normal of the X-Y plane, whereas tee and reducer use X and that
        /// normal.
        /// </summary>
        public static ObjectId DrawP3DElbow(SR_CompGroup decGroup)
        {
            var deccompid = ObjectId.Null;
            var xData = decGroup.XData;

            double nd = GetNDFrmXData(xData);
            SetSpecInfo(GetSpecFrmXData(xData), nd, Plant3DObjects.NDUnits);
            GetCompOrigin(xData);
            var xDir = GetCompXDir(xData);
            var yDir = GetCompYDir(xData);
            var cp = GetCompCP(xData);

            var propNames = new StringCollection();
            var propVals = new StringCollection();

            propNames.Add("NominalDiameter");
            propVals.Add(NomDiameter.ToString());

            var prt = FetchSpecPart("Elbow", propNames, propVals); if (prt == null)
                return deccompid;

            var symbolId = Plant3DObjects.CM.GetSymbol(prt, Plant3DObjects.DB);
            var inlineAsset = new PipeInlineAsset();

            inlineAsset.SymbolId = symbolId;
            inlineAsset.Position = cp;

            Vector3d dirX = xDir.GetNormal();
            Vector3d dirY = yDir.GetNormal();
            Vector3d dirZ = dirX.CrossProduct(dirY);
            dirZ = dirZ.GetNormal();

            inlineAsset.SetOrientation(dirY, dirZ);
            deccompid = AddObjectToDatabase(prt, inlineAsset, string.Empty, null);

            return deccompid;
        }

        /// <summary>
        /// Places a reducer at the origin, selected by size and by a Size text built from the main
        /// and run sizes, oriented by X and the normal of the X-Y plane.
        /// </summary>
        public static ObjectId DrawP3DReducer(SR_CompGroup decGroup)
        {
            var deccompid = ObjectId.Null;
            var xData = decGroup.XData;

            double nd = GetNDFrmXData(xData);
            SetSpecInfo(GetSpecFrmXData(xData), nd, Plant3DObjects.NDUnits);

            var pointOrigin = GetCompOrigin(xData);
            var xDir = GetCompXDir(xData);
            var yDir = GetCompYDir(xData);

            var propNames = new StringCollection();
            var propVals = new StringCollection();

            propNames.Add("NominalDiameter");
            propVals.Add(NomDiameter.ToString());
            // RUN_SIZE is parsed as plain text; a missing or unparsable value gives 0.
            double rsize = GetRunSizeFrmXData(xData);
            NominalDiameter rNd = new NominalDiameter(rsize);
            propNames.Add("Size");            
            // Main and run size joined with inch marks, e.g. 6 and 4 give 6"x4".
            string sizeStr = nd.ToString()+"\"x"+rsize.ToString()+"\"";
            propVals.Add(sizeStr);
            
            var prt = FetchSpecPart("Reducer", propNames, propVals);
            if (prt == null)
                return deccompid;

            var symbolId = Plant3DObjects.CM.GetSymbol(prt, Plant3DObjects.DB);
            var inlineAsset = new PipeInlineAsset();

            inlineAsset.SymbolId = symbolId;
            inlineAsset.Position = pointOrigin;

            Vector3d dirX = xDir.GetNormal();
            Vector3d dirY = yDir.GetNormal();
            Vector3d dirZ = dirX.CrossProduct(dirY);
            dirZ = dirZ.GetNormal();

            inlineAsset.SetOrientation(dirX, dirZ);
            deccompid = AddObjectToDatabase(prt, inlineAsset, string.Empty, null);

            return deccompid;
        }

        /// <summary>
        /// Places a tee at the AT_PTS CP point, oriented by X and the normal of the X-Y plane; only
        /// size filters the spec lookup.
        /// </summary>
        public static ObjectId DrawP3DTee(SR_CompGroup decGroup)
        {
            var deccompid = ObjectId.Null;
            var xData = decGroup.XData;

            double nd = GetNDFrmXData(xData);
            SetSpecInfo(GetSpecFrmXData(xData), nd, Plant3DObjects.NDUnits);
            GetCompOrigin(xData);
            var xDir = GetCompXDir(xData);
            var yDir = GetCompYDir(xData);
            var cp = GetCompCP(xData);

            var propNames = new StringCollection();
            var propVals = new StringCollection();

            propNames.Add("NominalDiameter");
            propVals.Add(NomDiameter.ToString());

            var prt = FetchSpecPart("Tee", propNames, propVals); if (prt == null)
                return deccompid;

            var symbolId = Plant3DObjects.CM.GetSymbol(prt, Plant3DObjects.DB);
            var inlineAsset = new PipeInlineAsset();

            inlineAsset.SymbolId = symbolId;
            inlineAsset.Position = cp;

            Vector3d dirX = xDir.GetNormal();
            Vector3d dirY = yDir.GetNormal();
            Vector3d dirZ = dirX.CrossProduct(dirY);
            dirZ = dirZ.GetNormal();

            inlineAsset.SetOrientation(dirX, dirZ);
            deccompid = AddObjectToDatabase(prt, inlineAsset, string.Empty, null);

            return deccompid;
        }

        public static PipeInlineAsset CreateInlineAsset()
        {
            return new PipeInlineAsset();
        }

        /// <summary>
        /// FACING_1 is returned as stored; a value that is not a string makes the cast throw.
        /// </summary>
        static string GetFacing(TypedValue[] xData)
        {
            return (string)ReadxDataProperty(xData, "AT_EXTDATA", "FACING_1");
        }

        static string GetRating(TypedValue[] xData)
        {
            return StripPostfix((string)ReadxDataProperty(xData, "AT_EXTDATA", "RATING"));
        }

        /// <summary>
        /// Removes every non-digit character, not just a trailing one: 300# becomes 300 and CL150
        /// becomes 150. Null input throws from Regex.Replace.
        /// </summary>
        public static string StripPostfix(string input)
        {
            return Regex.Replace(input, "[^0-9]", "");
        }

        /// <summary>
        /// Port data sits under an application name built from the port number, e.g. 2 gives
        /// AT_PORT_PORT2, with the point stored under LOC.
        /// </summary>
        static Point3d GetPortLocation(TypedValue[] xData, int pNum)
        {
            string appName = "AT_PORT_PORT" + pNum;
            return (Point3d)ReadxDataProperty(xData, appName, "LOC");
        }

        static Point3d GetCompOrigin(TypedValue[] xData)
        {
            return (Point3d)ReadxDataProperty(xData, "AT_COMP", "ORG");
        }

        static Point3d GetCompCP(TypedValue[] xData)
        {
            return (Point3d)ReadxDataProperty(xData, "AT_PTS", "CP");
        }

        /// <summary>
        /// Directions are stored as points and turned into vectors from the origin; they are not
        /// normalised here.
        /// </summary>
        static Vector3d GetCompXDir(TypedValue[] xData)
        {
            var xdir = (Point3d)ReadxDataProperty(xData, "AT_COMP", "X");
            return xdir.GetAsVector();
        }

        static Vector3d GetCompYDir(TypedValue[] xData)
        {
            var ydir = (Point3d)ReadxDataProperty(xData, "AT_COMP", "Y");
            return ydir.GetAsVector();
        }

        static string GetClassNameFrmXData(TypedValue[] xData)
        {
            return (string)ReadxDataProperty(xData, "AT_COMP", "CLS");
        }

        static string GetSTBFrmXData(TypedValue[] xData)
        {
            return (string)ReadxDataProperty(xData, "AT_COMP", "STB");
        }

        static string GetSpecFrmXData(TypedValue[] xData)
        {
            return (string)ReadxDataProperty(xData, "AT_COMP", "SPC");
        }

        /// <summary>
        /// Converts MAIN_SIZE text to a number; a missing entry leaves null, which Regex.Replace
        /// rejects with an exception.
        /// </summary>
        static double GetNDFrmXData(TypedValue[] xData)
        {
            var strNd = (string)ReadxDataProperty(xData, "AT_EXTDATA", "MAIN_SIZE");

            // In some spec nominal diameter unit is in inches or mm. E.g @ 3-OIL-0001-S4-7.
            // If input nominal diameter value contains suffix of "in" or "mm", those are removed
            // before conveting it to double
            string suffixPattern = @"(in|mm)$";
            // The pattern is case-sensitive and anchored to the end, so "3 in" becomes 3, but
            // "3IN" keeps its text and goes on to the fraction parser.
            strNd = Regex.Replace(strNd, suffixPattern, "").Trim();

            double retVal = 0.0;
            if (double.TryParse(strNd, out retVal))
                return retVal;

            // Reached when TryParse fails, e.g. for fraction text such as 1/2.
            return PVUtility.ParseFractionString(strNd);
        }

        /// <summary>
        /// COMP_LEN, BOLT_DIA and BOLT_LEN are cast directly, so they must be stored as reals; a
        /// missing entry or a text value throws.
        /// </summary>
        static double GetCompLenFrmXData(TypedValue[] xData)
        {
            return (double)ReadxDataProperty(xData, "AT_EXTDATA", "COMP_LEN");
        }

        static double GetBoltDiaFrmXData(TypedValue[] xData)
        {
            return (double)ReadxDataProperty(xData, "AT_EXTDATA", "BOLT_DIA");
        }

        static double GetBoltLengthFrmXData(TypedValue[] xData)
        {
            return (double)ReadxDataProperty(xData, "AT_EXTDATA", "BOLT_LEN");
        }

        /// <summary>
        /// Unlike the main size, no suffix is stripped here; TryParse leaves 0 when the text is
        /// null, missing or unparsable.
        /// </summary>
        static double GetRunSizeFrmXData(TypedValue[] xData)
        {
            double retVal = 0.00;
            double.TryParse((string)ReadxDataProperty(xData, "AT_EXTDATA", "RUN_SIZE"), out retVal);
            return retVal;
        }

        /// <summary>
        /// Maps class text to a part name by substring tests in a fixed order, so the first match
        /// wins. SUPPORT anywhere excludes the component, and PIPE is tested before ELBOW, TEE and
        /// the rest, so text containing both PIPE and TEE becomes Pipe. Tests are case-sensitive.
        /// STB is used unless it is null or empty, in which case CLS is used.
        /// </summary>
        static string GetP3DPartName(TypedValue[] xData)
        {
            string classname = GetSTBFrmXData(xData);
            if (classname == null || classname.Length == 0)
                classname = GetClassNameFrmXData(xData);

            if (classname == null)
                return null;

            if (classname.Contains("SUPPORT"))
                return null;

            if (classname.Contains("PIPE"))
                return "Pipe";

            if (classname.Contains("ELBOW"))
                return "ElbowPart";

            if (classname.Contains("FLANGE"))
                return "Flange";

            if (classname.Contains("VALVE") || classname.Contains("VALV"))
                return "Valve";

            if (classname.Contains("GASKET"))
                return "Flanged";
            if (classname.Contains("BUTTWELD"))
                return "Buttweld";
            if (classname.Contains("TEE"))
                return "Tee";
            if (classname.Contains("BOLT"))
                return "BoltSet";
            if (classname.Contains("REDUCER"))
                return "Reducer";

            return null;
        }

        /// <summary>
        /// Returns the origin when the entry is missing, because unboxing null throws, or when it
        /// is not a Point3d.
        /// </summary>
        public static Point3d ReadxDataPropPoint3D(TypedValue[] data, string appName, string propName)
        {
            try
            {
                return (Point3d)ReadxDataProperty(data, appName, propName);
            }
            catch
            {
                return Point3d.Origin;
            }
        }

        public static double ReadxDataPropDouble(TypedValue[] data, string appName, string propName)
        {
            try
            {
                return Convert.ToDouble(ReadxDataProperty(data, appName, propName));
            }
            catch
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Convert.ToString gives an empty string for a missing entry, so the catch only covers
        /// conversion failures.
        /// </summary>
        public static string ReadxDataPropString(TypedValue[] data, string appName, string propName)
        {
            try
            {
                return Convert.ToString(ReadxDataProperty(data, appName, propName));
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Reads xdata as flat name/value pairs. It finds a 1001 entry whose value is appName, then
        /// looks for a 1000 string equal to propName and returns the value of the entry right after
        /// it, whatever its type. Returns null when no pair is found.
        /// </summary>
        public static object ReadxDataProperty(TypedValue[] data, string appName, string propName)
        {
            foreach (TypedValue value in data)
            {
                if (value.TypeCode != 1001)
                    continue;

                if (value.Value.ToString() != appName)
                    continue;

                var appPos = Array.IndexOf(data, value);

                // The scan runs to the end of the array and does not stop at the next 1001 entry,
                // so a name found only under a later application is still returned. Every 1000
                // entry is tested, values included, and a name in the last slot has no value and
                // is skipped.
                for (var index = appPos + 1; index < data.Length; index++)
                {
                    var tv = data[index];
                    if (tv.TypeCode != 1000) continue;
                    if (index + 1 >= data.Length) continue;

                    var valTV = data[index + 1];

                    if (tv.Value.ToString() != propName) continue;
                    return valTV.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the name the same way as ReadxDataProperty and collects the values after it, up to
        /// but not including the next 1002 entry or the end of the data. Each value is cast to
        /// string, so a non-string entry throws. The first non-empty list is returned; a name
        /// followed directly by a 1002 entry yields nothing, and the search goes on. Returns an
        /// empty array when nothing is found.
        /// </summary>
        public static string[] ReadxDataValList(TypedValue[] data, string appName, string propName)
        {
            var propList = new List<string>();

            foreach (TypedValue value in data)
            {
                if (value.TypeCode != 1001)
                    continue;

                if (value.Value.ToString() != appName)
                    continue;

                var appPos = Array.IndexOf(data, value);

                for (var index = appPos + 1; index < data.Length; index++)
                {
                    var tv = data[index];

                    if (tv.TypeCode != 1000) continue;
                    if (index + 1 >= data.Length) continue;
                    if (tv.Value.ToString() != propName) continue;
                    // Step past the name so that collection starts at its first value.
                    index++;

                    for (; index < data.Length; index++)
                    {
                        if (data[index].TypeCode == 1002) //end of list
                            break;
                        propList.Add((string)data[index].Value);
                    }

                    if (propList.Count > 0)
                        return propList.ToArray();
                }
            }
            return propList.ToArray();
        }

        /// <summary>
        /// Adds a pipe, inline asset or connector through the piping object adder inside one
        /// transaction, then gives it the current group's color and a layer derived from the
        /// group's layer. Types are compared exactly, not with is. Only SystemException and
        /// UnableToLinkException are caught; any other exception propagates. Returns Null on any
        /// caught failure.
        /// </summary>
        public static ObjectId AddObjectToDatabase(SpecPart specPart, Part part, string connectionName, PartSizePropertiesCollection connectionPropColl)
        {
            var retId = ObjectId.Null;
            var poa = Plant3DObjects.POA;
            if (poa == null)
            {
                Plant3DObjects.ED.WriteMessage("Error: Cannot create PipingObjectAdder");
                return retId;
            }

            var tm = Plant3DObjects.DB.TransactionManager;

            try
            {
                using (var transaction = tm.StartTransaction())
                {
                    if (part.GetType() == typeof(Pipe))
                    {
                        Pipe asset = part as Pipe;
                        poa.Add(specPart, asset);
                    }
                    else if (part.GetType() == typeof(PipeInlineAsset))
                    {
                        PipeInlineAsset asset = part as PipeInlineAsset;
                        poa.Add(specPart, asset);
                    }
                    else if (part.GetType() == typeof(Connector))
                    {
                        var join = part as Connector;
                        poa.Add(connectionName, connectionPropColl, join);
                    }

                    transaction.AddNewlyCreatedDBObject(part, true);
                    // A null CurrentDGroup throws NullReferenceException here, which is caught as
                    // a SystemException and results in Null.
                    part.ColorIndex = CurrentDGroup.ColorIndex;
                    part.Layer = DEC_CADHelper.CreatePVLayer(CurrentDGroup.Layer, Plant3DObjects.DB, "P3D_");
                    transaction.Commit();
                    // The id is read only once the part is committed, so a failed add returns
                    // Null rather than the id of a rolled-back object.
                    retId = part.ObjectId;
                }
            }
            catch (SystemException ex)
            {
                // On an exception the transaction is disposed without commit and Null is
                // returned.
                Plant3DObjects.ED.WriteMessage("Error: Exception while appending objects.\n");
                Plant3DObjects.ED.WriteMessage(ex.Message);
            }
            catch (UnableToLinkException ex)
            {
                Plant3DObjects.ED.WriteMessage("Error: Exception while appending objects.\n");
                Plant3DObjects.ED.WriteMessage(ex.Message);
            }

            return retId;
        }

        /// <summary>
        /// Looks up a part of the given type in the current spec, falling back to the default spec
        /// when the current one lacks that type. Rows are read in order, and the first whose type
        /// and nominal value equal the current size is taken; its units then replace the current
        /// size units. If no row matches, specPart still holds the last row read and that row is
        /// returned. Null is returned when neither spec has the type or the reader yields no rows.
        /// </summary>
        public static SpecPart FetchSpecPart(string PartName, StringCollection PropertyNames, StringCollection PropertyValues)
        {

            SpecManager specManager = SpecManager.GetSpecManager();
            string specName = SpecName;

            if (!specManager.HasType(specName, PartName))
            {
                // The fallback is also stored in SpecName, so the weld builder and later lookups
                // use it until SetSpecInfo runs again.
                specName = DEFAULT_SPEC;
                SpecName = DEFAULT_SPEC;
            }

            SpecPart specPart = null;

            if (specManager.HasType(specName, PartName))
            {
                SpecPartReader reader = specManager.SelectParts(specName, PartName, PropertyNames, PropertyValues);
                if (reader != null)
                {
                    while (reader.Next())
                    {
                        specPart = reader.Current;
                        var ndValue = specPart.NominalDiameter.Value;
                        // Size is matched on the number alone; units are not compared.
                        if (specPart.Type.Equals(PartName) && ndValue == NomDiameter.Value)
                        {
                            SetSpecInfo(specName, ndValue, specPart.NominalDiameter.Units);
                            break;
                        }
                    }
                }
            }
            return specPart;
        }

        /// <summary>
        /// Builds the sub-part list for a connector by joint name, ignoring letter case. Flanged
        /// needs a gasket and adds a bolt set only when the gasket exists; buttweld builds a weld
        /// part from the current size and spec; boltset adds the lookup result as it is. Unknown
        /// names or an empty list give null.
        /// </summary>
        public static PartSizePropertiesCollection FetchConnectorSpecParts(string jointName, StringCollection propertyNames, StringCollection propertyValues)
        {
            PartSizePropertiesCollection colletion = new PartSizePropertiesCollection();

            switch (jointName.ToLower())
            {
                case "flanged":
                    {
                        var pspGasket = FetchSpecPart("Gasket", propertyNames, propertyValues);
                        if (pspGasket != null)
                        {
                            colletion.Add(pspGasket);
                            var pspBoltSet = FetchSpecPart("BoltSet", propertyNames, propertyValues);
                            if (pspBoltSet != null)
                            {
                                colletion.Add(pspBoltSet);
                            }
                        }
                    }
                    break;
                case "buttweld":
                    {
                        // The weld part carries the current NomDiameter and SpecName, so
                        // SetSpecInfo must already have run for this component.
                        var pspWeld = new NonSpecPart();
                        pspWeld.Name = "Buttweld";
                        pspWeld.Type = "Buttweld";
                        pspWeld.NominalDiameter = NomDiameter;
                        pspWeld.Spec = SpecName;
                        pspWeld.SetPropValue("NominalDiameter", NomDiameter.Value);
                        pspWeld.SetPropValue("NominalUnit", NomDiameter.Units);
                        pspWeld.SetPropValue("PartSizeLongDesc", "Buttweld");
                        pspWeld.SetPropValue("ShortDescription", "Buttweld");
                        colletion.Add(pspWeld);
                    }
                    break;
                case "boltset":
                    {
                        var pspBoltSet = FetchSpecPart("BoltSet", propertyNames, propertyValues);
                        colletion.Add(pspBoltSet);
                    }
                    break;
                default: break;
            }
            if (colletion.Count == 0)
                return null;
            return colletion;
        }

        /// <summary>
        /// Creates a connector and adds one sub-part per property set, chosen by type: a block part
        /// for a gasket, a bolt set, or a weld; other types are ignored. Sizes come from the shared
        /// NomDiameter rather than from each property set.
        /// </summary>
        public static Connector CreateConnector(PartSizePropertiesCollection pspColl)
        {
            var connector = new Connector
            {
                SlopeTolerance = 0.1,
                OffsetTolerance = 0.0
            };

            foreach (PartSizeProperties psp in pspColl)
            {
                switch (psp.Type.ToLower())
                {
                    case "gasket":
                        var subPart = new BlockSubPart();
                        try
                        {
                            // The symbol is set only when the gasket has geometry parameters; any
                            // failure in this block drops the gasket sub-part entirely.
                            if (psp.PropValue("ContentGeometryParamDefinition") != null)
                            {
                                subPart.SymbolId = Plant3DObjects.CM.GetSymbol(psp, Plant3DObjects.DB);
                            }

                            subPart.PartSizeProperties.NominalDiameter = NomDiameter;
                            connector.AddSubPart(subPart);
                        }
                        catch
                        { /* NO SYMBOL IN PNID MODE */ }
                        break;
                    case "boltset":
                        var boltPart = new BoltSetSubPart();
                        boltPart.PartSizeProperties.NominalDiameter = NomDiameter;
                        // Bolt length is twice the nominal value, e.g. size 6 gives 12, in the
                        // size's units.
                        boltPart.Length = 2 * NomDiameter.Value;
                        connector.AddSubPart(boltPart);
                        break;
                    case "buttweld":
                        double weldgapsize = 0.0;
                        string useweldgaps = string.Empty;
                        // The weld width stays 0 unless USEWELDGAPS is TRUE in any letter case;
                        // WELDGAPSIZE is then parsed, e.g. "3" gives 3, and unparsable text leaves
                        // 0 because TryParse resets it.
                        Plant3DObjects.Project.GetProjectVariable("USEWELDGAPS", out useweldgaps);
                        if (string.Compare("TRUE", useweldgaps, true) == 0)
                        {
                            string weldGap = string.Empty;
                            Plant3DObjects.Project.GetProjectVariable("WELDGAPSIZE", out weldGap);
                            if (!string.IsNullOrEmpty(weldGap))
                            {
                                double.TryParse(weldGap, out weldgapsize);
                            }
                        }

                        var subWeldPart = new WeldSubPart
                        {
                            Width = weldgapsize
                        };
                        subWeldPart.PartSizeProperties.NominalDiameter = NomDiameter;
                        subWeldPart.PartSizeProperties.Type = "Buttweld";
                        subWeldPart.PartSizeProperties.Spec = SpecName;
                        connector.AddSubPart(subWeldPart);
                        break;
                }
            }
            return connector;
        }

        /// <summary>
        /// Returns the port nearest the given point. Ties keep the earlier port because the test is
        /// strict, and an empty collection gives null.
        /// </summary>
        static Port GetClosestPort(Autodesk.ProcessPower.PnP3dObjects.PortCollection portCollection, Point3d weldLocation)
        {
            Port retPort = null;
            double dMinimumDistance = double.MaxValue;
            foreach (Port port in portCollection)
            {
                double distance = port.Position.DistanceTo(weldLocation);
                if (distance < dMinimumDistance)
                {
                    dMinimumDistance = distance;
                    retPort = port;
                }
            }
            return retPort;
        }

        /// <summary>
        /// Links each recorded joint to the parts on both sides: the part mapped for CID1 is
        /// connected at S2, and the part mapped for CID2 at S1. A side whose part was never mapped,
        /// e.g. because its draw returned Null, is left unconnected, so this should run once all
        /// groups have been drawn.
        /// </summary>
        public static void EstablishConnectivity()
        {
            foreach (var joint in mConnBuilder.Joints)
            {
                ObjectId jointObjID = joint.Key;
                JointData jData = joint.Value;

                //create connections
                ObjectId p3dCID = mConnBuilder.GetP3DID(jData.CID1);
                if (p3dCID != ObjectId.Null) // means we found the part
                {
                    ConnectParts(p3dCID, jointObjID, "S2");
                }
                ObjectId p3dCID2 = mConnBuilder.GetP3DID(jData.CID2);
                if (p3dCID2 != ObjectId.Null) // means we found the part
                {
                    ConnectParts(p3dCID2, jointObjID, "S1");
                }
            }
        }
    }
}
