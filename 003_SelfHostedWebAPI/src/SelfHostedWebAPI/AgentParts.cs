using AccountServices;
using FluffySpoon.AspNet.LetsEncrypt;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace SelfHostedWebAPI
{
    public static class AgentParts
    {
        /// <summary>
        /// The certificate library's renewal hook, whose handlers log the renewal's outcome.
        /// </summary>
        public static IServiceCollection AddAgentParts(this IServiceCollection services)
        {
            services.AddSingleton<ICertificateRenewalLifecycleHook>(sp =>
            {
                var logger = sp.GetRequiredService<ILogger<CertificateRenewalHook>>();
                return new CertificateRenewalHook(
                    ex => logger.LogError(ex, "Certificate renewal failed: {Message}", ex.Message),
                    () => logger.LogInformation("Certificate renewed"));
            });
            return services;
        }
    }
}
