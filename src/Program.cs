using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using H.NotifyIcon;
using LanreRel.Main.ViewModels;
using LanreRel.Main.Views;
using LanreRelClient.Common.GrpcContracts;
using System;

namespace LanreRel.Main
{
    public static class Program
    {
        /// <summary>
        /// Starts the tray app. The first argument, as an installer passes it, is the LaunchType:
        /// after an install or an update the main window opens at start, else the app stays in the tray.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var launchType = args.Length > 0 && Enum.TryParse(args[0], out LaunchType parsed) && Enum.IsDefined(parsed)
                ? parsed
                : LaunchType.Normal;

            using (var host = CreateHostBuilder(args).Build())
            {
                host.Start();
                var app = new Application();
                var mainVM = host.Services.GetRequiredService<MainVM>();
                var mainWindow = new MainWindow { DataContext = mainVM };
                using (var trayIcon = new TrayIconView { DataContext = host.Services.GetRequiredService<SystemTrayVM>() })
                {
                    trayIcon.ForceCreate(false);
                    mainVM.IsShow = launchType != LaunchType.Normal;
                    app.Run();
                }
                host.StopAsync().Wait();
            }
        }

        /// <summary>
        /// Every registration of the app; no WPF type, so that tests build this same host.
        /// </summary>
        public static IHostBuilder CreateHostBuilder(string[] args)
        {
            return Host.CreateDefaultBuilder(args)
                .UseContentRoot(AppContext.BaseDirectory)
                .ConfigureServices((context, services) =>
                {
                    services.AddSingleton<IIncomeClient>(provider => new IncomeClient(context.Configuration["EarnServiceAddress"]));
                    services.AddSingleton<UpdaterService>();
                    services.AddSingleton<SystemTrayVM>();
                    services.AddSingleton<LoginVM>();
                    services.AddSingleton<LoginSuccessVM>();
                    services.AddSingleton<MainVM>();
                });
        }
    }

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
