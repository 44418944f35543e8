/*
 * Adapts the certificate library's renewal lifecycle hook to two delegates supplied by the caller.
 * Start and stop do nothing. A successful renewal calls the success handler, and a renewal error
 * passes its exception to the exception handler, each synchronously.
 */
using FluffySpoon.AspNet.LetsEncrypt;
using System;
using System.Threading.Tasks;

namespace AccountServices
{
    class CertificateRenewalHook : ICertificateRenewalLifecycleHook
    {
        /// <summary>
        /// Both handlers run inside the hook call, so an exception thrown by a handler comes out of
        /// the hook method itself rather than as a faulted task.
        /// </summary>
        private readonly Action<Exception> _renewalExceptionHandler;
        private readonly Action _renewalSucceededHandler;
        public CertificateRenewalHook(Action<Exception> exceptionHandler, Action successHandler)
        {
            _renewalExceptionHandler = exceptionHandler;
            _renewalSucceededHandler = successHandler;
        }

        public Task OnStartAsync()
        {
            return Task.CompletedTask;
        }

        public Task OnStopAsync()
        {
            return Task.CompletedTask;
        }

        public Task OnRenewalSucceededAsync()
        {
            _renewalSucceededHandler();
            return Task.CompletedTask;
        }

        public Task OnExceptionAsync(Exception ex)
        {
            _renewalExceptionHandler(ex);
            return Task.CompletedTask;
        }
    }
}
