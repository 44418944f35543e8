/*
 * Declares one synchronous method that receives an Exception to handle and returns nothing.
 */
namespace SharedWebAPI.Services
{
    using System;
    public interface IExceptionHandlerService
    {
        void HandleException(Exception ex);
    }
}
