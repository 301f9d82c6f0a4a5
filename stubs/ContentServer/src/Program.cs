// Stand-in for the content server the player talks to. Started from the command line:
//   ContentServer --folder <dir> [--urls http://127.0.0.1:80] [--user <name> --password <pw>] [--max-request-kb 4096]
// It serves and stores real files in <dir>: plain HTTP downloads (deployments and content), the file transfer web
// service, the player REST service and the player Web API. With --user the requests must carry that sign-in.
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ContentServer
{
    public static class Program
    {
        public const string DefaultUrls = "http://127.0.0.1:80";

        public static int Main(string[] args)
        {
            var config = new ConfigurationBuilder().AddCommandLine(args).Build();
            string folder = config["folder"];
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                if (!string.IsNullOrEmpty(folder))
                    Console.Error.WriteLine("No folder " + Path.GetFullPath(folder));
                Console.Error.WriteLine("Usage: ContentServer --folder <dir> [--urls http://127.0.0.1:80] [--user <name> --password <pw>] [--max-request-kb 4096]");
                return 2;
            }

            var options = new ServerOptions
            {
                Folder = folder,
                User = config["user"],
                Password = config["password"] ?? string.Empty,
                MaxRequestKb = int.TryParse(config["max-request-kb"], out int kb) && kb > 0 ? kb : ServerOptions.DefaultMaxRequestKb
            };
            WebApplication app = Create(options, config["urls"] ?? DefaultUrls);
            app.Start();
            Console.WriteLine("Content server for {0} on {1}", options.RootFolder, string.Join(", ", app.Urls));
            app.WaitForShutdown();
            return 0;
        }

        /// <summary>
        /// Builds the server for the given folder and addresses (a port of 0 takes a free one; read
        /// the bound addresses from Urls after the start).
        /// </summary>
        public static WebApplication Create(ServerOptions options, string urls)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(urls);
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.Limits.MaxRequestBodySize = null);
            builder.Logging.ClearProviders();
            builder.Logging.AddSimpleConsole(console => console.SingleLine = true);
            builder.Logging.AddFilter("Microsoft", LogLevel.Warning);

            WebApplication app = builder.Build();
            var handler = new RequestHandler(options, app.Logger);
            app.Run(handler.HandleAsync);
            return app;
        }
    }

    public class ServerOptions
    {
        public const int DefaultMaxRequestKb = 4096;

        public string Folder { get; set; }

        /// <summary>The sign-in every request must carry; none when empty.</summary>
        public string User { get; set; }

        public string Password { get; set; } = string.Empty;

        /// <summary>The largest upload chunk the file transfer service takes, in kilobytes.</summary>
        public int MaxRequestKb { get; set; } = DefaultMaxRequestKb;

        public string RootFolder => Path.GetFullPath(Folder);

        public bool SignInRequired => !string.IsNullOrEmpty(User);

        public bool IsValidSignIn(string user, string password)
        {
            return !SignInRequired
                || (string.Equals(user, User, StringComparison.OrdinalIgnoreCase) && string.Equals(password ?? string.Empty, Password, StringComparison.Ordinal));
        }

        /// <summary>
        /// Maps a path relative to the given folder (either slash) to a full path inside it; null
        /// when it leads outside.
        /// </summary>
        public static string MapPath(string folder, string relativePath)
        {
            string root = Path.GetFullPath(folder);
            string relative = (relativePath ?? string.Empty).Replace('\\', '/').TrimStart('/');
            string full = Path.GetFullPath(Path.Combine(root, relative));
            return full == root || full.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal)
                ? full : null;
        }
    }
}
