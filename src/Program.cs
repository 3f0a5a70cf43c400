using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using LanreRelClient.Common.Logging;
using LanreRelClient.Common.Profile;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Hardcodet.Wpf.TaskbarNotification;

namespace LanreRel.Main
{
    /// <summary>
    /// How the app was launched: just installed, just updated, or a normal start.
    /// </summary>
    public enum LaunchType
    {
        Installed,
        Updated,
        Normal
    }
}
