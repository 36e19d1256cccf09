// Stand-in for AutoCAD's OPM (Properties palette) bridge asdkOPMNetExt.dll: the dynamic-property
// interfaces and one property manager per class that keeps the properties added to it.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.Runtime;

[assembly: InternalsVisibleTo("SyleVia.Tests")]

namespace Autodesk.AutoCAD.Windows.OPM
{
    public interface IDynamicProperty2
    {
        void GetGUID(out Guid propGUID);
        void GetDisplayName(out string szName);
        void IsPropertyEnabled(object pUnk, out int bEnabled);
        void IsPropertyReadOnly(out int bReadonly);
        void GetDescription(out string szName);
        void GetCurrentValueName(out string szName);
        void GetCurrentValueType(out ushort varType);
        void GetCurrentValueData(object pUnk, ref object pVarData);
        void SetCurrentValueData(object pUnk, object varData);
        void Connect(object pSink);
        void Disconnect();
    }

    public interface IDynamicPropertyNotify2 { }

    public interface IPropertyManager2
    {
        void AddProperty(object pDynPropObj);
    }

    /// <summary>The Properties palette's manager for one class: it keeps what was added.</summary>
    internal class PropertyManager : IPropertyManager2
    {
        internal readonly List<IDynamicProperty2> Properties = new List<IDynamicProperty2>();

        public void AddProperty(object pDynPropObj)
        {
            Properties.Add((IDynamicProperty2)pDynPropObj);
        }
    }

    public class xOPM
    {
        /// <summary>The managers by class name.</summary>
        internal static readonly Dictionary<string, PropertyManager> Managers = new Dictionary<string, PropertyManager>();

        public static object xGET_OPMPROPERTY_MANAGER(RXObject pAcRxClass)
        {
            string name = ((RXClass)pAcRxClass).Name;
            if (!Managers.TryGetValue(name, out PropertyManager manager))
                Managers[name] = manager = new PropertyManager();
            return manager;
        }
    }
}
