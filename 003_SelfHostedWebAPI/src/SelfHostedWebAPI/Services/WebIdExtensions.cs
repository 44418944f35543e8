using System.Linq;
using Seldevel.Controller;
using SharedWebAPI.Models;

namespace SelfHostedWebAPI.Services
{
    public static class WebIdExtensions
    {
        extension(ICollector collector)
        {
            /// <summary>
            /// The session's web id, the one the web pages find the session by.
            /// </summary>
            public string WebSessionUniqueID => collector.CollectorID;

            /// <summary>
            /// The web id of the newest summary that tracks a host of the session.
            /// </summary>
            public string WebSummaryUniqueID => SelfHostedPingServerService.WebSummaryId(collector.DBSummaryIDs.Last());
        }

        extension(ApplicationUser user)
        {
            /// <summary>
            /// The id the web pages know the user by: the stored user's id.
            /// </summary>
            public string WebID => user.Id;
        }
    }
}
