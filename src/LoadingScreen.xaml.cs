/*
 * A plain window loaded from XAML; MainWindow shows it while a changed presentation restarts.
 */
using System.Windows;
using System.Windows.Controls;

namespace LaminaSharp
{
    /// <summary>
    /// Interaktionslogik für LoadingScreen.xaml
    /// </summary>
    public partial class LoadingScreen : Window
    {
        public LoadingScreen()
        {
            InitializeComponent();
        }           
    }
}
