/*
 * Tests assorted core helpers without running the engine. It covers a named-pipe wrapper sending
 * MessagePack typeless messages, and a folder watcher that joins file contents into a named
 * snapshot. It also covers an IPv6 socket-address type, three prepared SQLite queries, time-span
 * text helpers, and socket helpers for interface addresses and space padding.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using App.Storage;
using App.Watching;
using DataAccess;
using MessagePack;
using Microsoft.Data.Sqlite;
using ScriptEngine;
using Seldevel.PacketGenerator.Remote;
using Sockets;
using Xunit;

namespace Tests.Core
{
    public class CoreTests
    {
        [Fact]
        public async Task NamedPipeWrapperWritesTypelessMessages()
        {
            // A fresh pipe name per run keeps repeated or parallel runs apart. Both ends are
            // awaited together because the server's wait ends only when the client connects.
            string name = "core-test-" + Guid.NewGuid().ToString("N");
            using var server = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            using var client = new NamedPipeClientStream(".", name, PipeDirection.InOut, PipeOptions.Asynchronous);
            await Task.WhenAll(server.WaitForConnectionAsync(), client.ConnectAsync());

            using var wrapper = new NamedPipeWrapper(server);
            // The reader and writer must be started before Write, since messages go out through
            // the wrapper's writer.
            wrapper.StartReaderAndWriter();
            wrapper.Write(new PacketGeneratorException { CollectorID = "c1", ExceptionMessage = "lost" });

            // The client side reads one MessagePack message; the 10-second token bounds the wait
            // if nothing arrives.
            using var reader = new MessagePackStreamReader(client);
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            var bytes = await reader.ReadAsync(timeout.Token);
            // Typeless deserialization recovers the concrete type from the bytes, so the test can
            // assert it directly.
            var message = Assert.IsType<PacketGeneratorException>(MessagePackSerializer.Typeless.Deserialize(bytes.Value));
            Assert.Equal("c1", message.CollectorID);
            Assert.Equal("lost", message.ExceptionMessage);
        }

        [Fact]
        public void FileWatcherLoadsTheFolderOnLoadAndOnChange()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(folder, "a.txt"), "one");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "sub", "b.txt"), "two");

            // The "onetwo" content shows the subfolder file is included, with a.txt read before
            // sub/b.txt.
            using var watcher = new FileWatcher("settings", folder);
            FileSnapshot first = watcher.Load();
            Assert.Equal("settings", first.Name);
            Assert.Equal("onetwo", System.Text.Encoding.ASCII.GetString(first.Content));

            var changed = new ManualResetEventSlim();
            FileSnapshot latest = null;
            // The handler is added after the first Load; rewriting a.txt must raise it within 10
            // seconds with the same snapshot name.
            watcher.AddLoaded(s => { latest = s; changed.Set(); });
            File.WriteAllText(Path.Combine(folder, "a.txt"), "three");
            Assert.True(changed.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal("settings", latest.Name);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SockAddrIn6KeepsAddressAndPortInNetworkOrder()
        {
            // 8080 is 0x1F90, so network order stores 0x1F then 0x90 in PortBytes, while Port()
            // gives back 8080.
            var address = new SockAddrIn6(new IPEndPoint(IPAddress.IPv6Loopback, 8080));
            Assert.Equal(IPAddress.IPv6Loopback, address.Address());
            Assert.Equal((ushort)8080, address.Port());
            Assert.Equal(new byte[] { 0x1F, 0x90 }, address.PortBytes);
            Assert.Equal((short)AddressFamily.InterNetworkV6, address.Family);
            // An IPv4 address is rejected.
            Assert.ThrowsAny<Exception>(() => new SockAddrIn6(IPAddress.Loopback));
        }

        [Fact]
        public void SqliteQueriesRunTheirStatements()
        {
            using var connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            using (var create = connection.CreateCommand())
            {
                create.CommandText = "CREATE TABLE Records (Id INTEGER, Name TEXT)";
                create.ExecuteNonQuery();
            }

            // The insert takes two parameters; with 7 and "seven" it affects one row, and the
            // first parameter's type is Int64 afterwards.
            using var insert = new SqliteParameterizedQuery();
            insert.Prepare(connection);
            insert.GetFirstParameter().Value = 7L;
            insert.GetSecondParameter().Value = "seven";
            Assert.Equal(1, insert.Execute());
            Assert.Equal(System.Data.DbType.Int64, insert.GetFirstParameter().DbType);

            // This query changes the stored name so the row reads back as "SEVEN", affecting one
            // row.
            using var update = new SqliteSimpleQuery();
            update.Prepare(connection);
            Assert.Equal(1, update.Execute());
            using (var read = connection.CreateCommand())
            {
                read.CommandText = "SELECT Name FROM Records WHERE Id = 7";
                Assert.Equal("SEVEN", read.ExecuteScalar());
            }

            // This one also affects the single row; executing an instance that was never prepared
            // throws ChainedException.
            using var delete = new SqliteBasicQuery();
            delete.Prepare(connection);
            Assert.Equal(1, delete.Execute());
            Assert.Throws<App.Batching.ChainedException>(() => new SqliteBasicQuery().Execute());
        }

        [Fact]
        public void JavascriptHelperShowsAndReadsTimeSpans()
        {
            var helper = new JavascriptHelper();
            var span = new TimeSpan(1, 2, 3, 4, 5);
            // The display form names each unit as d, h, m, s and ms, and the parser reads it back
            // to the same span. Zero shows as "0s", and the parser also takes the hh:mm:ss form,
            // so 01:30:00 is 90 minutes.
            Assert.Equal("1d 2h 3m 4s 5ms", helper.TimeSpanToDisplay(span));
            Assert.Equal(span, helper.TimeSpanFromString("1d 2h 3m 4s 5ms"));
            Assert.Equal("0s", helper.TimeSpanToDisplay(TimeSpan.Zero));
            Assert.Equal(TimeSpan.FromMinutes(90), helper.TimeSpanFromString("01:30:00"));
        }

        [Fact]
        public void SocketExtensionsFindAddressesAndPad()
        {
            // Takes the first loopback interface and expects its IPv4 address to be 127.0.0.1.
            NetworkInterface loopback = NetworkInterface.GetAllNetworkInterfaces().First(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback);
            Assert.Equal(IPAddress.Loopback, loopback.GetAddressOfFamily(AddressFamily.InterNetwork));

            // 32 is a space: two bytes padded to 4 get two spaces, a length of 1 cuts the input to
            // its first byte, and 0 gives an empty array.
            Assert.Equal(new byte[] { 65, 66, 32, 32 }, SocketExtensions.PadWithSpaces(4, new byte[] { 65, 66 }));
            Assert.Equal(new byte[] { 65 }, SocketExtensions.PadWithSpaces(1, new byte[] { 65, 66 }));
            Assert.Empty(SocketExtensions.PadWithSpaces(0, new byte[] { 65 }));
        }
    }
}
