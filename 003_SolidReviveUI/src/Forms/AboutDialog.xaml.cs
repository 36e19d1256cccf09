/*
 * Shows the About window, setting its version text to "Version " followed by the executing
 * assembly's version.
 */
using System.Reflection;
using System.Windows;

namespace SolidReviveUI.Forms
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();
            textBlockVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
