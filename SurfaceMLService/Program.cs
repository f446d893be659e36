/*
 * Starts a generic host that can run as a Windows service under a fixed name and registers the
 * Worker as its hosted background service.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;

namespace SurfaceMLService;

public class Program
{
    public static void Main(string[] args)
    {
        // Run blocks until the host shuts down.
        CreateHostBuilder(args).Build().Run();
    }

    public static IHostBuilder CreateHostBuilder(string[] args) =>
        Host.CreateDefaultBuilder(args)
        .UseWindowsService(options =>
        {
            options.ServiceName = "SurfaceMachineLearningService";
        })
        .ConfigureServices((hostContext, services) =>
        {
            services.AddHostedService<Worker>();
        });
}
