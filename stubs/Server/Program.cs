// Stand-in for the game's server: answers the client's calls from what it was sent, kept in
// memory, on 127.0.0.1 only.
//   dotnet run --project stubs/Server [-- --port 5080] [--developer NAME]... [--resources DIR]
// The port is also read from GAME_SERVER_PORT. An account created with a --developer name gets
// developer access (the client's console). The paths of the calls: Routes.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = Environment.GetEnvironmentVariable("GAME_SERVER_PORT") ?? "5080";
            var developers = new List<string>();
            var resources = Path.Combine(AppContext.BaseDirectory, "Resources");
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                {
                    port = args[++i];
                }
                else if (args[i] == "--developer" && i + 1 < args.Length)
                {
                    developers.Add(args[++i]);
                }
                else if (args[i] == "--resources" && i + 1 < args.Length)
                {
                    resources = args[++i];
                }
                else if (args[i].All(char.IsDigit))
                {
                    port = args[i];
                }
            }

            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            var app = builder.Build();
            app.UseWebSockets();

            var world = new World(developers, resources);
            Routes.Map(app, world);

            app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("Listening on http://127.0.0.1:" + port + "/"));
            app.Run();
        }
    }
}
