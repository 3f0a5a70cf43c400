/*
 * Code-behind for the login screen. It pushes the PasswordBox text into the LoginVM and opens
 * hyperlinks through the shell.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using LanreRel.Main.ViewModels;

namespace LanreRel.Main.Views
{
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// PasswordBox.Password cannot be data-bound, so each change is copied here. The cast
        /// requires the DataContext to be a LoginVM.
        /// </summary>
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ((LoginVM)DataContext).Password = ((PasswordBox)sender).Password;
        }

        private void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        }
    }
}
