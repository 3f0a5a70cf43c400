using System;

namespace LanreRel.Main
{
    /// <summary>
    /// Asks the main window to show the screen of ScreenType, and whether it is visible.
    /// </summary>
    public class NavigationMessage
    {
        public Type ScreenType { get; set; }
        public bool MainWindowVisible { get; set; }
    }
}
