/*
 * Writes a line number, pipe spec and nominal size into one static Plant 3D UI settings object.
 */
using Autodesk.ProcessPower.P3dUI;
using Autodesk.ProcessPower.PartsRepository;
using Autodesk.ProcessPower.PnP3dObjects;
using System.Windows;

namespace SolvaRia.SharedCode.P3D
{
    public partial class Plan3DPreference
    {
        private static UISettings m_Settings = new UISettings();
        private static NominalDiameter mND;

        public static void SetData(string lineNumber, string spec, double nomDia, string ndUnit)
        {
            // Spec and size are set together, and only when the spec defines a Pipe type;
            // otherwise the user is told and both stay unchanged.
            if (SpecManager.GetSpecManager().HasType(spec, "Pipe"))
            {
                m_Settings.CurrentSpec = spec;
                mND = new NominalDiameter(ndUnit, nomDia);
                m_Settings.CurrentSize = mND.ToString();
            }
            else
            {
                MessageBox.Show("Spec not found: " + spec, "Error");
            }
            
            // The line number is applied whatever happened to the spec, unless CreateLineNumber
            // reports nothing to change.
            if(CreateLineNumber(lineNumber, null) != PreferenceResult.kNothingtoChange)
                m_Settings.CurrentLineNumber = lineNumber;
        }
    }
}
