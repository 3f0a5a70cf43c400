using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace EarnStandIn
{
    /// <summary>
    /// Stand-in for the local Earn service (gRPC, HTTP/2 on GrpcPort) and its account site (HTTP/1.1
    /// on SitePort): the sign-in that links this device, and the update feed. Settings come from
    /// the arguments, e.g. --Version=9.9.9.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var configuration = builder.Configuration;
            var sitePort = configuration.GetValue("SitePort", 5080);
            var siteUrl = "http://localhost:" + sitePort;
            builder.WebHost.ConfigureKestrel(options =>
            {
                options.ListenLocalhost(configuration.GetValue("GrpcPort", 50051), listen => listen.Protocols = HttpProtocols.Http2);
                options.ListenLocalhost(sitePort, listen => listen.Protocols = HttpProtocols.Http1);
            });
            builder.Services.AddGrpc();
            builder.Services.AddSingleton(new EarnState(
                configuration["Email"] ?? "user@example.com",
                configuration["Password"] ?? "secret",
                configuration.GetValue("HourlyBonusCredits", 3.6f),
                siteUrl + "/dashboard"));

            var app = builder.Build();
            app.MapGrpcService<EarnServiceStandIn>();
            app.MapGet("/signin", (string device, EarnState state) => state.Link(device)
                ? Results.Content("<html><body>This device is now linked to your account.</body></html>", "text/html")
                : Results.NotFound());
            app.MapGet("/update.json", () => Results.Json(new
            {
                version = configuration["Version"] ?? "1.0.0.0",
                win = configuration["Win"] ?? siteUrl + "/download/setup.exe"
            }));
            return app;
        }
    }
}
