// Stand-in for FluffySpoon.AspNet.LetsEncrypt (a certificate renewal library no registry serves):
// only the lifecycle hook that the program implements. The renewal loop that calls it is the
// library's; here whoever plays that part calls the hook's members.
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
