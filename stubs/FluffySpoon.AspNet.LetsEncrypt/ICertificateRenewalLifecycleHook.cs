// Stand-in for FluffySpoon.AspNet.LetsEncrypt (not served by any registry): only the type that the
// program's files name, the hook the certificate renewal calls as it runs.

using System;
using System.Threading.Tasks;

namespace FluffySpoon.AspNet.LetsEncrypt
{
    public interface ICertificateRenewalLifecycleHook
    {
        Task OnStartAsync();

        Task OnStopAsync();

        Task OnRenewalSucceededAsync();

        Task OnExceptionAsync(Exception error);
    }
}
