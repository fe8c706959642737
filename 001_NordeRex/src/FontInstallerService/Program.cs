/*
 * Entry point. With --uninstall it runs FontInstallerUnInstall and ends. Otherwise it builds a
 * generic host with FontInstallerService as a hosted service and runs it as a service, or as a
 * console app when a debugger is attached or --console is given.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

using NordeRex;
using NordeRex.Model;
using System;
using System.Threading.Tasks;

namespace FontInstallerService
{
    class Program
    {
        static async Task Main(string[] args)
        {
            try
            {
                bool isService = !System.Diagnostics.Debugger.IsAttached
                              && !Array.Exists(args, n => n == "--console");

                if (Array.Exists(args, n => n == "--uninstall"))
                {
                    uninstall();
                }
                else
                {
                    var builder = new HostBuilder()
                       .ConfigureServices((hostContext, services) =>
                       {
                           services.AddHostedService<FontInstallerService>();
                       })
                       ;

                    if (isService)
                    {
                        // Exceptions from the host are logged and end the process with exit code 1.
                        await builder.RunAsServiceAsync();
                    }
                    else
                    {
                        await builder.RunConsoleAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                // The uninstall path is covered by this same catch, so its exceptions are logged
                // and also set exit code 1.
                NLog.LogManager.GetCurrentClassLogger().Error(ex);
                Environment.ExitCode = 1;
            }
        }

        private static void uninstall()
        {
            FontInstallerUnInstall unInstall = new FontInstallerUnInstall();
            unInstall.unInstall();
        }
    }
}
