/*
 * Edits the PowerPoint and viewer paths, the presentation path and the automatic start flag. The
 * constructor copies the saved user settings into the controls, and the browse buttons only fill
 * the text boxes from file dialogs. OK writes every control back and saves, while Cancel or
 * closing the window discards the edits. MainWindow reloads the viewer path after this dialog
 * returns.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace LaminaSharp
{
    /// <summary>
    /// Interaktionslogik für Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {
        public Settings()
        {
            InitializeComponent();

            // The settings class is named by its full path because this window's own class is also
            // called Settings.
            txtPowerPointPath.Text = LaminaSharp.Properties.Settings.Default.PowerPointPath;
            txtPowerPointViewerPath.Text = LaminaSharp.Properties.Settings.Default.PowerPointViewerPath;
            cbAutomaticStart.IsChecked = LaminaSharp.Properties.Settings.Default.AutomaticStart;
            txtPresentationPath.Text = LaminaSharp.Properties.Settings.Default.PresentationPath;
        }

        private void btnBrowsePowerPoint_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "Anwendungen (*.exe)|*.exe",
            };
            
            // ShowDialog returns bool?, so comparing with true treats a dismissed dialog, false or
            // null, as no change.
            if(openFileDialog.ShowDialog() == true)
            {
                txtPowerPointPath.Text = openFileDialog.FileName;
            }
        }


        private void btnBrowsePowerPointViewer_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "Anwendungen (*.exe)|*.exe",
            };

            if (openFileDialog.ShowDialog() == true)
            {
                txtPowerPointViewerPath.Text = openFileDialog.FileName;
            }
        }

        private void btnBrowsePresentation_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = @"PowerPoint-Präsentationen (*.pptx;*.ppt;*.pps)|*.pptx;*.ppt;*.pps",
            };

            if (openFileDialog.ShowDialog() == true)
            {
                txtPresentationPath.Text = openFileDialog.FileName;
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            LaminaSharp.Properties.Settings.Default.PowerPointPath = txtPowerPointPath.Text;
            LaminaSharp.Properties.Settings.Default.PowerPointViewerPath = txtPowerPointViewerPath.Text;
            
            // IsChecked is bool?; an indeterminate (null) box is stored as false, so
            // AutomaticStart turns on only for a plain check.
            if(cbAutomaticStart.IsChecked == null || cbAutomaticStart.IsChecked == false)
            {
                LaminaSharp.Properties.Settings.Default.AutomaticStart = false;
            }
            else
            {
                LaminaSharp.Properties.Settings.Default.AutomaticStart = true;
            }

            // Paths are saved as typed, without checking that the files exist; MainWindow's
            // LoadViewerPath tests existence when it picks the executable.
            LaminaSharp.Properties.Settings.Default.PresentationPath = txtPresentationPath.Text;
            
            LaminaSharp.Properties.Settings.Default.Save();
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
