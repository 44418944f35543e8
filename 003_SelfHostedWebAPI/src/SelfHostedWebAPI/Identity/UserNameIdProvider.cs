using Microsoft.AspNetCore.SignalR;

namespace SelfHostedWebAPI.Identity
{
    /// <summary>
    /// The hub knows a signed-in user by its user name, the name UserUpdated is sent to.
    /// </summary>
    public class UserNameIdProvider : IUserIdProvider
    {
        public string GetUserId(HubConnectionContext connection)
        {
            return connection.User?.Identity?.Name;
        }
    }
}
