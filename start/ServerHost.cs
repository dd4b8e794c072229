using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;

namespace Start
{
    /// <summary>Starts the local server replacement (stubs/Server) in this process.</summary>
    public static class ServerHost
    {
        public static IDisposable Start(Settings settings)
        {
            WebApplication app = LocalServer.Start(settings.ServerUrl, settings.ServerDataDir);
            settings.ServerUrl = LocalServer.BaseUrl(app);
            return new Stopper(app);
        }

        private sealed class Stopper : IDisposable
        {
            private readonly WebApplication app;

            public Stopper(WebApplication app)
            {
                this.app = app;
            }

            // Stopped off the frame loop's thread: its SynchronizationContext is not pumped while this waits.
            public void Dispose() => Task.Run(async () =>
            {
                await app.StopAsync();
                await app.DisposeAsync();
            }).GetAwaiter().GetResult();
        }
    }
}
