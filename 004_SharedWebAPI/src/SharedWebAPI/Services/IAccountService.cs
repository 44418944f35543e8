/*
 * Declares async login, logout, current-user and password-change operations, plus a synchronous
 * hook that hands the service a SignalR HubCallerContext.
 */
namespace SharedWebAPI.Services
{
    using SharedWebAPI.Models;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.SignalR;

    public interface IAccountService
    {
        Task<ServiceUser> Login(LoginModel model);
        Task<bool> Logout();
        Task<ServiceUser> GetCurrentUser();
        Task<bool> ChangePassword(string currentPassword, string newPassword);
        void UseHubContext(HubCallerContext context);
    }
}
