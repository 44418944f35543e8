/*
 * Subclasses the shared query base to supply update text and leave Initialize doing nothing.
 */
using Sockets;
using Microsoft.Data.Sqlite;

namespace DataAccess
{
    public class SqliteSimpleQuery : App.Batching.SqliteQueryBase
    {
        protected override void Initialize() { }
        protected override string GetUpdateText() => StringResources.UpdateQueryText();
    }
}
