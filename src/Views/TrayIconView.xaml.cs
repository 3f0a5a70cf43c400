/*
 * Tray icon, a TaskbarIcon whose code-behind only loads its XAML.
 */
using H.NotifyIcon;

namespace LanreRel.Main.Views
{
    public partial class TrayIconView : TaskbarIcon
    {
        public TrayIconView()
        {
            InitializeComponent();
        }
    }
}
