using System;
using System.IO;
using Microsoft.Extensions.Configuration;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// The web server's own settings, read from appsettings.json or the command line
    /// (--DataFolder, --RequireSignIn, --Username).
    /// </summary>
    public class WebServerSettings
    {
        /// <summary>
        /// The folder of the database, the stored sessions and the stand-ins' files; a relative
        /// path is taken from the working folder.
        /// </summary>
        public string DataFolder { get; set; }

        /// <summary>
        /// False lets every caller in without signing in, with every claim.
        /// </summary>
        public bool RequireSignIn { get; set; }

        /// <summary>
        /// The name shown for a caller let in without signing in.
        /// </summary>
        public string Username { get; set; }

        public static WebServerSettings Read(IConfiguration configuration)
        {
            return new WebServerSettings
            {
                DataFolder = Path.GetFullPath(configuration["DataFolder"] ?? "data"),
                RequireSignIn = string.Equals(configuration["RequireSignIn"], bool.TrueString, StringComparison.OrdinalIgnoreCase),
                Username = configuration["Username"] ?? "admin",
            };
        }
    }

    public class WebServerSettingsProvider
    {
        public WebServerSettingsProvider(WebServerSettings settings)
        {
            Settings = settings;
        }

        public WebServerSettings Settings { get; }
    }
}
