/*
 * Shows a dialog with the running assembly's version number, closed by its OK button.
 */
using System.Reflection;
using System.Windows;

namespace WelmeLia
{
    /// <summary>
    /// Interaction logic for AboutDlg.xaml
    /// </summary>
    public partial class AboutDlg : Window
    {
        public AboutDlg()
        {
            InitializeComponent();
            // InitializeComponent must run first, as it creates versionLbl.
            versionLbl.Content = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
