using System;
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

            public void Dispose() => app.StopAsync().GetAwaiter().GetResult();
        }
    }
}
