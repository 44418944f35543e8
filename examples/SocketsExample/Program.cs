/*
 * Runs several library helpers one after another on input it creates, and prints what each
 * returns. The steps are independent and share nothing but the console: a temporary folder is
 * loaded through a file watcher and then deleted, IPv6 addresses are wrapped, three queries run on
 * an in-memory SQLite table, a time span is turned into text and read back, and details of the
 * loopback interface are printed.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using App.Storage;
using App.Watching;
using DataAccess;
using Microsoft.Data.Sqlite;
using ScriptEngine;
using Sockets;

namespace SocketsExample
{
    /// <summary>
    /// Runs the core library's folder watcher, IPv6 address, SQLite queries, script helper and
    /// socket helpers on input it makes, and prints what each gives.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // A new GUID in "N" form (32 hex digits, no dashes) gives each run its own folder
            // name, so files from an earlier run can't end up in the snapshot.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sockets-example-" + Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(folder, "hello.txt"), "hello ");
            File.WriteAllText(Path.Combine(folder, "world.txt"), "world");
            FileSnapshot snapshot;
            // Load is called while the watcher is alive, and the using block ends the watcher
            // before the folder is deleted below.
            using (var watcher = new FileWatcher("example", folder))
                snapshot = watcher.Load();
            Console.WriteLine($"FileWatcher: snapshot '{snapshot.Name}' holds \"{Encoding.ASCII.GetString(snapshot.Content)}\"");
            // The recursive flag deletes the two text files along with the folder.
            Directory.Delete(folder, true);

            var address = new SockAddrIn6(new IPEndPoint(IPAddress.IPv6Loopback, 443));
            Console.WriteLine($"SockAddrIn6: {address.Address()} port {address.Port()} (bytes {BitConverter.ToString(address.PortBytes)})");
            // A line is printed here only if the constructor throws; if it accepts the IPv4
            // address, the step prints nothing.
            try
            {
                new SockAddrIn6(IPAddress.Loopback);
            }
            catch (Exception e)
            {
                Console.WriteLine($"SockAddrIn6: a 4-byte address is refused: {e.Message}");
            }

            // An in-memory SQLite database exists only while this connection stays open, so the
            // table and every query below must use this one connection.
            using (var connection = new SqliteConnection("Data Source=:memory:"))
            {
                connection.Open();
                using (var create = connection.CreateCommand())
                {
                    create.CommandText = "CREATE TABLE Records (Id INTEGER, Name TEXT)";
                    create.ExecuteNonQuery();
                }
                // These using declarations are disposed at the end of this block, in reverse
                // order, before the connection itself is closed.
                using var insert = new SqliteParameterizedQuery();
                insert.Prepare(connection);
                insert.GetFirstParameter().Value = 1L;
                insert.GetSecondParameter().Value = "first";
                Console.WriteLine($"SqliteParameterizedQuery: {insert.Execute()} row inserted");
                using var update = new SqliteSimpleQuery();
                update.Prepare(connection);
                Console.WriteLine($"SqliteSimpleQuery: {update.Execute()} row updated");
                using var delete = new SqliteBasicQuery();
                delete.Prepare(connection);
                Console.WriteLine($"SqliteBasicQuery: {delete.Execute()} row deleted");
            }

            var helper = new JavascriptHelper();
            // The time span is 0 days, 1 hour, 2 minutes, 3 seconds and 400 milliseconds.
            string shown = helper.TimeSpanToDisplay(new TimeSpan(0, 1, 2, 3, 400));
            Console.WriteLine($"JavascriptHelper: \"{shown}\" reads back as {helper.TimeSpanFromString(shown)}");

            // First throws InvalidOperationException if the machine reports no loopback interface.
            NetworkInterface loopback = NetworkInterface.GetAllNetworkInterfaces().First(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback);
            // The bar printed after the padded text shows where it ends, so any trailing spaces
            // can be seen.
            Console.WriteLine($"SocketExtensions: {loopback.Name} has {loopback.GetAddressOfFamily(AddressFamily.InterNetwork)}; \"{Encoding.ASCII.GetString(SocketExtensions.PadWithSpaces(8, Encoding.ASCII.GetBytes("pad")))}|\"");
        }
    }
}
