/*
 * Lets the user enter and check a licence: on load the fields are filled from the saved user
 * settings, and the verify button checks the key against the name with LicenseManager. It then
 * either saves both values or sets both to null and saves, so a failed check also wipes any
 * earlier licence.
 */
using LaminaSharp.Classes;
using LaminaSharp.Properties;
using System.Windows;
using System.Windows.Controls;

namespace LaminaSharp
{
    /// <summary>
    /// Interaktionslogik für License.xaml
    /// </summary>
    public partial class License : Window
    {
        public License()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            tbUsername.Text = LaminaSharp.Properties.Settings.Default.LicenseName;
            tbLicenseKey.Text = LaminaSharp.Properties.Settings.Default.LicenseKey;
        }

        private void btnVerifyLicense_Click(object sender, RoutedEventArgs e)
        {
            var LicenseManager = new LicenseManager();

            // The result is only stored here; MainWindow rereads the settings through its own
            // VerifyLicense after this dialog closes, which sets its licence flag.
            if (LicenseManager.VerifyLicenseKey(tbLicenseKey.Text, tbUsername.Text) == true)
            {
                lblLicenseStatus.Content = "Lizenzschlüssel erfolgreich überprüft";
                LaminaSharp.Properties.Settings.Default.LicenseName = tbUsername.Text;
                LaminaSharp.Properties.Settings.Default.LicenseKey = tbLicenseKey.Text;
                LaminaSharp.Properties.Settings.Default.Save();
            }
            else
            {
                lblLicenseStatus.Content = "Ungültiger Lizenzschlüssel";
                LaminaSharp.Properties.Settings.Default.LicenseName = null;
                LaminaSharp.Properties.Settings.Default.LicenseKey = null;
                LaminaSharp.Properties.Settings.Default.Save();

            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
