/*
 * Declares async reads and writes of string values, each addressed by a KVPType category and a
 * string key, with a bool result on writes.
 */
namespace BandwidthTests
{
    using SharedWebAPI.Services;
    using System.Threading.Tasks;

    public interface IKvpService
    {
        Task<string> GetKvpValue(KVPType kvpType, string key);
        Task<bool> SetKvpValue(KVPType kvpType, string key, string val);
    }
}
