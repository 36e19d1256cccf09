using Autodesk.AutoCAD.ApplicationServices.Core;

using SolvaRia.SharedCode;

using System;
using System.IO;
using System.Linq;
using System.Reflection;

using OPM = Autodesk.AutoCAD.Windows.OPM;

#pragma warning disable CA1416

namespace JalbeZo
{
    public class MyPlugin : Autodesk.AutoCAD.Runtime.IExtensionApplication
    {
        // Maintains state
        static bool mPaletteLoaded;
        // Set once the properties are added, so a load retried after a later failure does not add
        // them a second time.
        static bool mPropsAdded;
        // Counts the properties added so far, so a failure part way through resumes after them.
        static int mPropsCount;

        /// <summary>
        /// Initialize only subscribes. The real loading waits for the first DocumentActivated,
        /// which also supplies an Editor for progress and error messages.
        /// </summary>
        void Autodesk.AutoCAD.Runtime.IExtensionApplication.Initialize()
        {
            // Attach event handlers
            // You want to time the loading of the palettes until AFTER
            // the initialization, as they depend on certain states
            // This is the only way to know if initialization has
            // completed, for instance
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated +=
                new Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventHandler(DocumentManager_DocumentActivated);
        }

        void Autodesk.AutoCAD.Runtime.IExtensionApplication.Terminate()
        {
            // Unhooks the handler only if loading completed.
            if (mPaletteLoaded)
            {
                OPM.IPropertyManager2 PPM = (OPM.IPropertyManager2)OPM.xOPM.xGET_OPMPROPERTY_MANAGER(
                              Autodesk.AutoCAD.Runtime.SystemObjects.ClassDictionary.At("AcDbEntity"));

                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated -=
                    new Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventHandler(DocumentManager_DocumentActivated);
            }
        }

        private void LoadAsby(string asbyName, Autodesk.AutoCAD.EditorInput.Editor ed)
        {
            string pluginPath = Assembly.GetExecutingAssembly().Location;
            string asbyPath = Path.Combine(Path.GetDirectoryName(pluginPath), asbyName);

            try
            {
                // Loads from the folder this plugin was loaded from. Failures are reported on the
                // command line and not rethrown, so the caller carries on even when the load
                // failed.
                Assembly.LoadFrom(asbyPath);
            }
            catch (FileNotFoundException ex)
            {
                ed.WriteMessage("The specified assembly was not found: " + asbyPath);
            }
            catch (BadImageFormatException ex)
            {
                ed.WriteMessage("The specified assembly is not a valid .NET assembly: " + asbyPath);
            }
            catch (Exception ex)
            {
                ed.WriteMessage("An error occurred while loading the assembly: " + ex.Message);
            }
        }

        void DocumentManager_DocumentActivated(object sender,
            Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventArgs e)
        {
            // The static flag makes registration run once per session. It is set only after every
            // step succeeds, so a failure leaves it false and the next activation runs the sequence
            // again, except for properties already added.
            if (mPaletteLoaded == false)
            {
                try
                {
                    if (e.Document != null)
                    {
                        e.Document.Editor.WriteMessage("SyleVia loading started.\n");

                        //got to load the asdkOPMNetExt assembly from the user local directory then define the category
                        //for our properties which are local to our plugin
                        LoadAsby("asdkOPMNetExt.dll", e.Document.Editor);

                        // Properties are registered on AcDbEntity so every entity is offered them;
                        // CustomProp.IsPropertyEnabled narrows this to one component type.
                        OPM.IPropertyManager2 PPM = (OPM.IPropertyManager2)OPM.xOPM.xGET_OPMPROPERTY_MANAGER(
                              Autodesk.AutoCAD.Runtime.SystemObjects.ClassDictionary.At("AcDbEntity"));


                        // One CustomProp is added for each schema property.
                        if (!mPropsAdded)
                        {
                            foreach (PropSchema newProp in PropMapManager.GlobInstance.GetAllProps().Skip(mPropsCount))
                            {
                                CustomProp customProp = new CustomProp (newProp);
                                PPM.AddProperty(customProp);
                                mPropsCount++;
                            }
                            mPropsAdded = true;
                        }

                        //make sure we load the Property Palette AFTER the AsdkOPMNetExt assembly is loaded
                        MyCommands.ShowPalette();
                        // Set only after the palette is shown, so an exception in any earlier step
                        // leaves loading to be retried.
                        mPaletteLoaded = true;
                        e.Document.Editor.WriteMessage("SyleVia loading completed.\n");
                    }
                }
                catch (System.Exception msg)
                {
                    e.Document.Editor.WriteMessage("SyleVia Initialization Error [" + msg.Message + "] \n");
                }
            }
        }
    }
}
