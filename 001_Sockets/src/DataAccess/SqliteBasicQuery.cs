/*
 * Subclasses the shared query base to supply delete text and leave Reset doing nothing.
 */
using Sockets;
using Microsoft.Data.Sqlite;

namespace DataAccess
{
    public class SqliteBasicQuery : App.Batching.SqliteQueryBase
    {
        protected override void Reset()
        {
        }
        protected override string GetDeleteText() => StringResources.DeleteQueryText();
    }
}
