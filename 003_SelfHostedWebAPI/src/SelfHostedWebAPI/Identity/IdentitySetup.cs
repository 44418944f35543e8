using System.IO;
using System.Threading.Tasks;
using AccountServices;
using BandwidthTests;
using MailSender;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Repositories;
using SharedWebAPI.Models;
using SharedWebAPI.Services;

namespace SelfHostedWebAPI.Identity
{
    public static class IdentitySetup
    {
        /// <summary>
        /// The scheme that picks, per request, the one that authenticates it.
        /// </summary>
        public const string SelectorScheme = "Selector";

        public const string DatabaseFileName = "webinterface.db";

        /// <summary>
        /// The users' database in the data folder, ASP.NET Core Identity over it, the authentication
        /// schemes (the Identity cookie, the no-authentication and the LiveShare handlers), one policy
        /// per claim and the user, account and LiveShare services. A request holding a LiveShare
        /// cookie is authenticated by its link; any other by the Identity cookie when sign-in is
        /// required, else by the no-authentication handler.
        /// </summary>
        public static IServiceCollection AddIdentityParts(this IServiceCollection services, string dataFolder, bool signInRequired)
        {
            var folder = Path.GetFullPath(dataFolder);
            services.AddHttpContextAccessor();
            services.AddDbContext<WebInterfaceContext>(o => o.UseSqlite("Data Source=" + Path.Combine(folder, DatabaseFileName)));
            services.AddIdentity<ApplicationUser, IdentityRole>()
                .AddEntityFrameworkStores<WebInterfaceContext>()
                .AddDefaultTokenProviders();
            services.ConfigureApplicationCookie(o =>
            {
                o.Events.OnRedirectToLogin = context => Answer(context.Response, StatusCodes.Status401Unauthorized);
                o.Events.OnRedirectToAccessDenied = context => Answer(context.Response, StatusCodes.Status403Forbidden);
            });

            var liveShareCookie = StringStore.StringTable.GetString53();
            services.AddAuthentication(o =>
                {
                    o.DefaultScheme = SelectorScheme;
                    o.DefaultAuthenticateScheme = SelectorScheme;
                    o.DefaultChallengeScheme = SelectorScheme;
                    o.DefaultForbidScheme = SelectorScheme;
                })
                .AddPolicyScheme(SelectorScheme, null, o => o.ForwardDefaultSelector = context =>
                    context.Request.Cookies.ContainsKey(liveShareCookie) ? Consts.SharedAccessAuthentication
                    : signInRequired ? IdentityConstants.ApplicationScheme : Consts.CommandLineAccessAuthentication)
                .AddScheme<NoAuthenticationOptions, SelfHostedNoAuthenticationHandler>(Consts.CommandLineAccessAuthentication, null)
                .AddScheme<LiveShareAuthenticationOptions, SelfHostedLiveShareAuthenticationHandler>(Consts.SharedAccessAuthentication, null);
            services.AddAuthorization(o =>
            {
                foreach (var definition in WebClaimDefinition.Definitions)
                    o.AddPolicy(definition.Name, p => p.RequireClaim(definition.StorageString));
            });

            services.AddSingleton<IEmailSender<ApplicationUser>>(new FolderEmailSender<ApplicationUser>(Path.Combine(folder, "mail")));
            services.AddSingleton<IUserIdProvider, UserNameIdProvider>();
            services.AddScoped<UserService>();
            services.AddScoped<CurrentUserService>();
            services.AddScoped<IAccountService, AccountService>();
            services.AddScoped<ILiveShareRepository, LiveShareRepository>();
            services.AddScoped<ILiveShareService, LiveShareService>();
            return services;
        }

        /// <summary>
        /// Creates the data folder and the database in it when they are not there yet.
        /// </summary>
        public static WebApplication UseIdentityParts(this WebApplication app)
        {
            using (var scope = app.Services.CreateScope())
            {
                var context = scope.ServiceProvider.GetRequiredService<WebInterfaceContext>();
                var builder = new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder(context.Database.GetConnectionString());
                Directory.CreateDirectory(Path.GetDirectoryName(builder.DataSource));
                context.Database.EnsureCreated();
            }
            return app;
        }

        private static Task Answer(HttpResponse response, int statusCode)
        {
            response.StatusCode = statusCode;
            return Task.CompletedTask;
        }
    }
}
