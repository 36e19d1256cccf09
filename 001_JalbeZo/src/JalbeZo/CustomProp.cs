/*
 * Exposes one schema-defined, read-only entity property to AutoCAD's property palette through COM
 * by answering the IDynamicProperty2 and IAcPiCategorizeProperties callbacks. Each instance wraps
 * the PropSchema given to its constructor, and MyPlugin adds one instance per schema to the entity
 * property manager. The property's identity, label, description and category text come from that
 * schema. Whether the property shows, and what value it reads, are looked up for each entity
 * through ComponentCache by the entity's type and by the schema's Name.
 */
using Autodesk.AutoCAD.Windows.OPM;
using Autodesk.AutoCAD.Windows.ToolPalette;

using SolvaRia.SharedCode;
using System.Runtime.InteropServices;

namespace JalbeZo
{
    [ComVisible(true)]
    [Guid("F60AE3DA-0373-4d24-82D2-B2646517ABCB")]
    [ProgId("SyleVia.CustomProperty.1")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IDynamicProperty2))]
    public class CustomProp : IDynamicProperty2, IAcPiCategorizeProperties
    {
        private IDynamicPropertyNotify2 m_pSink;
        PropSchema m_pPropSchema;

        public CustomProp (in PropSchema propSchema)
        {
           m_pPropSchema = propSchema;
        }

        void IDynamicProperty2.GetGUID(out System.Guid propGUID)
        {
            // Guid.Parse throws a FormatException when the schema's GUID text is not a valid GUID,
            // so each schema must carry one.
            propGUID=System.Guid.Parse(m_pPropSchema.GUID);
        }

        void IDynamicProperty2.GetDisplayName(out string szName)
        {
                szName=m_pPropSchema.Display;
        }
 
        void IDynamicProperty2.IsPropertyEnabled(object pUnk, out int bEnabled)
        {
            // Starts disabled and turns on only when the entity's type name equals the schema's
            // CompType ignoring case, so a type "abc" matches CompType "ABC".
            bEnabled=0;
            string strName = ComponentCache.GetEntityType(pUnk);
            if (string.Compare(m_pPropSchema.CompType, strName, true) == 0)
            {
                bEnabled = 1;
            }
        }

        void IDynamicProperty2.IsPropertyReadOnly(out int bReadonly)
        {
                // Reported read-only for every entity, so the palette does not offer this value
                // for editing.
                bReadonly=1;
        }

        void IDynamicProperty2.GetDescription(out string szName)
        {
                szName=m_pPropSchema.Description;
        }

        void IDynamicProperty2.GetCurrentValueName(out string szName)
        {
                szName="ACAD_NOUNITS";
        }

        void IDynamicProperty2.GetCurrentValueType(out System.UInt16 varType)
        {
            // The value type is a COM string (BSTR), so the palette treats the value as text.
            varType=(ushort)VarEnum.VT_BSTR;
        }

        void IDynamicProperty2.GetCurrentValueData(object pUnk, ref object pVarData)
        {
            // Reads this entity's value from ComponentCache under the schema's Name, and the
            // result replaces whatever the caller passed in.
            pVarData = ComponentCache.GetEntityProperty(pUnk, m_pPropSchema.Name);
        }

        void IDynamicProperty2.SetCurrentValueData(object pUnk, object varData)
        {

        }

        void IDynamicProperty2.Connect(object pSink)
        {
                m_pSink=(IDynamicPropertyNotify2)pSink;
        }

        void IDynamicProperty2.Disconnect()
        {
            m_pSink=null;
        }

        void IAcPiCategorizeProperties.MapPropertyToCategory(int dispatchId, out int categoryId)
        {
                // Every dispatch id maps to the same category id, and the category callbacks below
                // ignore the id, so all properties of an instance share one category.
                categoryId=5;
        }

        void IAcPiCategorizeProperties.GetCategoryName(int categoryId, uint lcid, out string categoryName)
        {
            categoryName = m_pPropSchema.Category;
        }

        void IAcPiCategorizeProperties.GetCategoryDescription(int categoryId, uint lcid, out string categoryDescription)
        {
            categoryDescription = m_pPropSchema.Category;
        }

        void IAcPiCategorizeProperties.GetCategoryWeight(int categoryId, out int categoryWeight)
        {
                categoryWeight=10000;
        }

        void IAcPiCategorizeProperties.GetParentCategory(int categoryId, out int parentCategoryId)
        {
                parentCategoryId=0;
        }

        void IAcPiCategorizeProperties.GetUniqueID(out string value)
        {
            // The schema GUID text with the literal suffix "GUID" appended serves as the
            // category's unique id.
            value = m_pPropSchema.GUID + "GUID";
        }
        //CA1045: Do not pass types by reference
        public void GetCommandButtons(int categoryId, out object commandButtons)
        {
                commandButtons=null;
        }
        void IAcPiCategorizeProperties.GetCommandButtons(int categoryId, out object commandButtons)
        {
                GetCommandButtons(categoryId, out commandButtons);
        }
    }
}
