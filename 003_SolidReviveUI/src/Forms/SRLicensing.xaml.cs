/*
 * Lets the user view and enter a unit key, looks up that key's licensing details, and shows them
 * in the window. The key lives in a shared static property of the usage reader. On open, the
 * window shows the stored key, fetches its details and sets the support mail link, but only if a
 * key is already present. Saving writes the text box into the shared property and fetches the
 * details again. Each fetch fills four text blocks, or puts an error message in the first one and
 * clears the rest.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using static SolvaRia.SharedCode.SR_UsageReader;

namespace SolidReviveUI.Forms
{
    /// <summary>
    /// Interaction logic for SRLicensing.xaml
    /// </summary>
    public partial class SRLicensing : Window
    {
        public SRLicensing()
        {
            InitializeComponent();
            LoadUnitKey();
        }

        private void LoadUnitKey()
        {
            if (!string.IsNullOrEmpty (SolvaRia.SharedCode.SR_UsageReader.UnitKey))
            {
                textBoxUnitKey.Text = SolvaRia.SharedCode.SR_UsageReader.UnitKey;
                LoadUnitInfo ();
                SetHyperlink();
            }
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // The text box value goes into the shared property before the reload, and no key is
            // passed to the lookup call.
            SolvaRia.SharedCode.SR_UsageReader.UnitKey = textBoxUnitKey.Text;
            LoadUnitInfo();
        }

        /// <summary>
        /// The method is async void, so every failure is caught here; a null result is raised as an
        /// exception so it reaches the same error display.
        /// </summary>
        async void LoadUnitInfo()
        {
            try
            {
                var unitKeyInfo = await SolvaRia.SharedCode.SR_UsageReader.GetUnitKeyInformationAsync();

                if (unitKeyInfo == null)
                {
                    throw new Exception("Unit key information could not be retrieved.");
                }

                // Move the update to the UI thread
                Application.Current.Dispatcher.Invoke(() =>
                {
                    textBlockClientName.Text = "Client Name: " + unitKeyInfo.UserName;
                    textBlockLicenseType.Text = "License Type: " + unitKeyInfo.LicenseType;
                    textBlockUnitsAvailable.Text = $"Units Available: {unitKeyInfo.UnitAvailable}";
                    textBlockUnitsConsumed.Text = $"Units Consumed: {unitKeyInfo.UnitConsumed}";
                });
            }
            catch (Exception ex)
            {
                // Move error message update to the UI thread
                Application.Current.Dispatcher.Invoke(() =>
                {
                    textBlockClientName.Text = "Error: " + ex.Message;
                    textBlockLicenseType.Text = "";
                    textBlockUnitsAvailable.Text = "";
                    textBlockUnitsConsumed.Text = "";
                });
            }
        }

        void SetHyperlink()
        {
            // Define email parameters
            string to = "support@vendor.example";
            // Escaping turns spaces and newlines into percent codes, such as %20 and %0A, which
            // keeps the mailto query valid.
            string subject = Uri.EscapeDataString("Licensing Information");
            string body = Uri.EscapeDataString(
                "Dear Support,\n\n" +
                "I am evaluating SolidRevive and need a trial license.\n\n" +
                "Thanks");

            // Create the mailto link
            string mailtoLink = $"mailto:{to}?subject={subject}&body={body}";

            // Set the hyperlink's NavigateUri
            SupportHyperlink.NavigateUri = new Uri(mailtoLink);
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the system's default handler open the mailto URI, and marking
            // the event handled stops any further navigation.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
