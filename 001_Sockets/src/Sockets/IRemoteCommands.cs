/*
 * Declares asynchronous remote command calls, a two-value variant enum, an item callback, and a
 * provider that returns items as a list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sockets
{
    public interface IRemoteCommands
    {
        /// <summary>
        /// Parameters are passed as a string dictionary and the result comes back as a string, so
        /// any structure is up to the caller.
        /// </summary>
        Task<string> ExecuteAsync(Dictionary<string, string> parameters);

        Task<string> QueryAsync(string command, bool flag);

        /// <summary>
        /// Returns a plain Task, so callers learn when the command completes but receive no result.
        /// </summary>
        Task SubmitAsync(string command);
    }

    public enum Variant
    {
        Primary,
        Secondary
    }

    public delegate void ItemHandler(ItemData item);

    public interface IItemProvider
    {
        IList<ItemRecord> GetItems();
    }
}
