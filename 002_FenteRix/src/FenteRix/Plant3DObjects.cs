/*
 * Holds the shared Plant 3D context in static fields: the database, the editor, the content
 * manager, the Piping project part and its data link managers, an object adder, and the units.
 * Initialize fills everything at once, and every property only returns what it stored. Until
 * Initialize runs each property returns null, and calling it again replaces all the values.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.PnP3dObjects;
using Autodesk.ProcessPower.ProjectManager;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.PnP3dDataLinks;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.P3dProjectParts;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;

namespace FenteRix
{
    public class Plant3DObjects
    {
        static Database mDB;
        static Editor mED;
        static ContentManager mCM;
        static Project mCP;
        static DataLinksManager mDlm;
        static DataLinksManager3d mDlm3D;
        static PipingObjectAdder mPipeObjAdder;

        static PipingProject mPipProject;

        //SRS Decode group units
        static string mNDUnits;
        //DWG Units
        static string mDWGUnits;

        /// <summary>
        /// Needs an active document and a current Plant project with a "Piping" part. ndUnits is
        /// the unit of decode group values and defaults to "IN".
        /// </summary>
        public static void Initialize(Database db,string ndUnits="IN")
        {
            mDB = db;
            mED = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            mCM = ContentManager.GetContentManager();
            mCP = PlantApplication.CurrentProject.ProjectParts["Piping"];

            // The order matters: the 3D manager is built from this manager, and the object adder
            // is built from the 3D manager.
            mDlm = mCP.DataLinksManager;

            mDlm3D = DataLinksManager3d.Get3dManager(mDlm);

            mPipeObjAdder = new PipingObjectAdder(mDlm3D, mDB);

            mNDUnits = ndUnits;

            // Drawing units are read once here; later unit changes in the drawing are not seen
            // until Initialize runs again.
            mDWGUnits = DwgUnitReader.ReadCurrentDrawingUnits();
            mPipProject = new PipingProject();
        }

        public static string NDUnits
        {
            get { return mNDUnits;}
        }

        public static string DWGUnits
        {
            get { return mDWGUnits;}
        }
        
        public static PipingProject PipProject
        {
            get { return mPipProject;}
        } 

        public static Database DB
        {
            get { return mDB;  }
        }

        public static Editor ED
        {
            get { return mED;  }
        }

        public static ContentManager CM
        {
            get { return mCM; }
        }

        public static Project Project
        { 
            get { return mCP; }
        }

        public static DataLinksManager DLM
        {
            get { return mDlm; }
        }

        public static Autodesk.ProcessPower.PnP3dDataLinks.DataLinksManager3d DLM3D
        {
            get { return mDlm3D; }
        }

        public static PipingObjectAdder POA
        {
            get { return mPipeObjAdder; }
        }

    }
}
