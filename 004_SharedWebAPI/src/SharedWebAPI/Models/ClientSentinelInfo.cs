using MagHubShared.Data_Transfer_Objects;

namespace SharedWebAPI.Models {
    /// <summary>
    /// A remote agent as this server knows it: the hub's agent info.
    /// </summary>
    public class ClientSentinelInfo : SentinelInfo {
    }
}
