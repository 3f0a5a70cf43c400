/*
 * Main window code-behind that only loads its XAML.
 */
using System.Windows;

namespace LanreRel.Main.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
