/*
 * Extends IHostBuilder so that one call sets up Windows service hosting, builds the host and runs
 * it until the token is cancelled or the host stops.
 */
using Microsoft.Extensions.Hosting;
using System.Threading;
using System.Threading.Tasks;

namespace FontInstallerService
{
    public static class HostBuilderExtensions
    {
        /// <summary>
        /// Windowsサービスとしてホストを実行
        /// </summary>
        public static Task RunAsServiceAsync(this IHostBuilder hostBuilder, CancellationToken cancellationToken = default)
        {
            return hostBuilder.UseWindowsService().Build().RunAsync(cancellationToken);
        }
    }
}
