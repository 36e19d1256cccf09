using System.IO;
using System.Windows;
using SolvaRia.SharedCode;

namespace SolidReviveUI.Forms
{
    /// <summary>
    /// Interaction logic for UserRegistration.xaml
    /// </summary>
    public partial class UserRegistration : Window
    {
        public UserRegistration()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Writes the registration file that MainWindow.Window_Loaded checks, so the dialog is not
        /// shown again.
        /// </summary>
        private void ButtonRegister_Click(object sender, RoutedEventArgs e)
        {
            var file = SolidRevivePath.UserRegistrationFilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, new[] { "Name: " + textBoxName.Text, "Email: " + textBoxEmail.Text });
            Close();
        }
    }
}
