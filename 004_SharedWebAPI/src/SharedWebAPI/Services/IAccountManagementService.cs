namespace SharedWebAPI.Services
{
    /// <summary>
    /// Account is pinned at 0; User and AccountAndUser follow as 1 and 2.
    /// </summary>
    public enum KVPType
    {
        Account = 0,
        User,
        AccountAndUser
    }
}

namespace BandwidthTests
{
    using SharedWebAPI.Services;
    using System.Threading.Tasks;

    public interface IKvpService
    {
        Task<string> GetKvpValue(KVPType kvpType, string key);
        /// <summary>
        /// The bool result reports whether the value was stored.
        /// </summary>
        Task<bool> SetKvpValue(KVPType kvpType, string key, string val);
    }
}
