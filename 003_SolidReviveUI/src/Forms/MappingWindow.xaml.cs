/*
 * Builds one read-only grid tab per component type from the shared property-map instance, so the
 * window only shows mappings and nothing can be edited.
 */
using System.Windows;
using System.Windows.Controls;
using SolvaRia.SharedCode;

namespace SolidReviveUI.Forms
{
    /// <summary>
    /// Shows the mapping file's Source/Target lists, one tab per component type.
    /// </summary>
    public partial class MappingWindow : Window
    {
        public MappingWindow()
        {
            InitializeComponent();
            var propMap = PropMapManager.GlobInstance;
            foreach (var compType in PropMapManager.GetAllCompTypes())
            {
                // The tab header and grid both use the mapping name, so component types that share
                // a mapping name get identical tabs.
                var mapName = propMap.GetMappingName(compType);
                tabMappings.Items.Add(new TabItem
                {
                    Header = mapName,
                    Content = new DataGrid { ItemsSource = propMap.GetMappings(mapName), IsReadOnly = true }
                });
            }
        }
    }
}
