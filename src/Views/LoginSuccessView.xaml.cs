/*
 * Code-behind for the signed-in screen. Its hyperlink handler opens the link's address through the
 * shell.
 */
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace LanreRel.Main.Views
{
    public partial class LoginSuccessView : UserControl
    {
        public LoginSuccessView()
        {
            InitializeComponent();
        }

        private void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the shell open the URL with the default browser.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        }
    }
}
