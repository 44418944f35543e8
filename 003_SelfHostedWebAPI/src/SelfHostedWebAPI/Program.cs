/*
 * Builds the web host from the settings, registers the identity parts, the engine-facing services,
 * the controllers and the SignalR hub, then sets up the request pipeline and runs it. Several
 * services are registered twice, as a concrete type and as an interface that resolves to that same
 * registration, so both names reach one shared instance. Controllers and hub use the same JSON
 * options. A failed request's exception type decides its status code.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using AccountServices;
using FluffySpoon.AspNet.LetsEncrypt;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Seldevel.Settings;
using SelfHostedWebAPI.Identity;
using SelfHostedWebAPI.Services;
using SharedWebAPI.Hubs;
using SharedWebAPI.Models;
using SharedWebAPI.Services;

namespace SelfHostedWebAPI
{
    /// <summary>
    /// The program's start: reads its settings (appsettings.json or the command line), creates the
    /// trace engine and the services over it, and serves the controllers and the hub.
    /// </summary>
    public partial class Program
    {
        public const string HubPath = "/mainhub";

        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var settings = WebServerSettings.Read(builder.Configuration);
            // Nothing happens if the folder already exists. The folder is in place before any
            // service below is handed its path.
            Directory.CreateDirectory(settings.DataFolder);

            var services = builder.Services;
            services.AddSingleton(new WebServerSettingsProvider(settings));
            services.AddIdentityParts(settings.DataFolder, settings.RequireSignIn);

            services.AddSingleton<ServiceResolver>();
            services.AddSingleton<SelfHostedPingServerService>();
            // The interface resolves to the concrete singleton, so code asking for either one
            // shares a single instance and its state.
            services.AddSingleton<IPingServerService>(sp => sp.GetRequiredService<SelfHostedPingServerService>());
            services.AddSingleton<SelfHostedEventBroadcastingService>();
            services.AddScoped<SelfHostedAuthService>();
            services.AddScoped<SelfHostedDataService>();
            // Because this registration is scoped, the interface and the concrete type give the
            // same instance within one request scope.
            services.AddScoped<IWebDataService>(sp => sp.GetRequiredService<SelfHostedDataService>());
            services.AddScoped<ISignalRRegistrationService, SignalRRegistrationService>();
            services.AddSingleton<ISettingStorage>(new SettingStorage(settings.DataFolder));
            services.AddScoped<ISettingsService, SelfHostedSettingsService>();
            services.AddSingleton<SidekickService>();
            // The factory runs when the hook is first resolved. A failed renewal logs the
            // exception with its message, and a success logs an information line.
            services.AddSingleton<ICertificateRenewalLifecycleHook>(sp =>
            {
                var logger = sp.GetRequiredService<ILogger<CertificateRenewalHook>>();
                return new CertificateRenewalHook(
                    ex => logger.LogError(ex, "Certificate renewal failed: {Message}", ex.Message),
                    () => logger.LogInformation("Certificate renewed"));
            });

            // Inserting at 0 puts this provider before the built-in ones. It returns null for
            // every type except IRowUpdateRequest, so other parameters still reach the usual
            // binders. The application part also picks up the controllers in MainHub's assembly.
            services.AddControllers(o => o.ModelBinderProviders.Insert(0, new RowUpdateRequestBinderProvider()))
                .AddApplicationPart(typeof(MainHub).Assembly)
                .AddJsonOptions(o => Configure(o.JsonSerializerOptions));
            // The hub's payloads go through the same Configure as the controllers' JSON, so a DTO
            // reads and writes the same way over both.
            services.AddSignalR().AddJsonProtocol(o => Configure(o.PayloadSerializerOptions));

            var app = builder.Build();
            app.UseIdentityParts();
            // Runs once on the singleton after Build and before app.Run, so the server connection
            // is set up before the first request is served.
            app.Services.GetRequiredService<SelfHostedPingServerService>().SetupServerConnection();

            // The handler is registered before authentication and the endpoints, so it catches
            // exceptions thrown in those later stages.
            app.UseExceptionHandler(error => error.Run(AnswerError));
            app.UseAuthentication();
            app.UseAuthorization();
            app.MapControllers();
            app.MapHub<MainHub>(HubPath);
            app.Run();
        }

        /// <summary>
        /// The DTOs keep their data in public fields, the insights' statistics can be NaN or
        /// infinite, and the row requests arrive as their one implementation.
        /// </summary>
        static void Configure(JsonSerializerOptions options)
        {
            options.IncludeFields = true;
            // The |= keeps any flags already set and adds the one that writes and reads NaN and
            // Infinity as the strings "NaN" and "Infinity".
            options.NumberHandling |= JsonNumberHandling.AllowNamedFloatingPointLiterals;
            options.Converters.Add(new RowUpdateRequestConverter());
        }

        /// <summary>
        /// A request that fails answers with the message of the code's own error.
        /// </summary>
        static Task AnswerError(HttpContext context)
        {
            var error = context.Features.Get<IExceptionHandlerFeature>()?.Error;
            // For example, a NotFoundException gives 404 and an UnauthorizedAccessException gives
            // 403. Any other exception, or none at all, gives 500.
            context.Response.StatusCode = error is NotFoundException || error is TargetNotFoundException ? StatusCodes.Status404NotFound
                : error is UnauthorizedException || error is UnauthorizedAccessException ? StatusCodes.Status403Forbidden
                : StatusCodes.Status500InternalServerError;
            context.Response.ContentType = "text/plain";
            // The body is the exception's message as plain text, or empty when there is none.
            return context.Response.WriteAsync(error?.Message ?? string.Empty);
        }
    }
}
