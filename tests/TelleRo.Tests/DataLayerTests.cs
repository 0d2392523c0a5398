/*
 * Tests the data and network helpers the app builds on, apart from any device. The Manager over
 * Repository over SQLiteDatabase runs against a fresh SQLite file for each test and is checked for
 * insert versus update on save, predicate search and delete by id. HttpClientWrapper is checked
 * for how it escapes a query dictionary, using a loopback HttpListener. The assembly attribute
 * turns off parallel test runs for the whole test assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using GARBEVEL.Library.Data;
using GARBEVEL.Library.Data.SQLite;
using GARBEVEL.Library.Net;
using SQLite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelleRo.Tests
{
    public class DataLayerTests : IDisposable
    {
        /// <summary>
        /// The only table, declared through the Types of Configuration; ID is filled in by SQLite
        /// on insert.
        /// </summary>
        public class Row : IEntity
        {
            [PrimaryKey, AutoIncrement]
            public int ID { get; set; }
            public string Name { get; set; }
            public int Group { get; set; }
        }

        class Configuration : ISQLiteConfiguration
        {
            public string FilePath { get; set; }
            /// <summary>
            /// Types lists the entity types the database holds, here only Row.
            /// </summary>
            public Type[] Types => new[] { typeof(Row) };
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own uniquely named
        /// database file, which Dispose deletes.
        /// </summary>
        readonly string _path = Path.Combine(Path.GetTempPath(), $"tellero-{Guid.NewGuid():N}.db3");
        readonly Manager<Row> _manager;

        public DataLayerTests()
        {
            _manager = new Manager<Row>(new Repository(new SQLiteDatabase(new Configuration { FilePath = _path })));
        }

        public void Dispose()
        {
            File.Delete(_path);
        }

        [Fact]
        public void SaveOfAFoundRowUpdatesItInsteadOfAddingOne()
        {
            Assert.True(_manager.Save(new Row { Name = "first", Group = 1 }));
            var found = _manager.Find(x => x.Name == "first");
            found.Name = "renamed";
            // Found comes back with its ID set, so saving it again must update that row rather
            // than insert a second one.
            Assert.True(_manager.Save(found));

            var all = _manager.Search(x => true);
            Assert.Single(all);
            Assert.Equal("renamed", all[0].Name);
            // The old name no longer matches, and Find returns null when nothing matches.
            Assert.Null(_manager.Find(x => x.Name == "first"));
        }

        [Fact]
        public void SearchReturnsEveryMatchAndDeleteRemovesById()
        {
            _manager.Save(new Row { Name = "a", Group = 1 });
            _manager.Save(new Row { Name = "b", Group = 2 });
            _manager.Save(new Row { Name = "c", Group = 1 });

            // Search returns every match; OrderBy makes the check independent of row order.
            Assert.Equal(new[] { "a", "c" }, _manager.Search(x => x.Group == 1).Select(x => x.Name).OrderBy(x => x));

            var b = _manager.Find(x => x.Name == "b");
            // Delete takes the ID and reports true once the row is removed.
            Assert.True(_manager.Delete(b.ID));
            Assert.Null(_manager.Find(x => x.Name == "b"));
            Assert.Equal(2, _manager.Search(x => true).Count);
        }

        [Fact]
        public async Task HttpClientWrapperSendsTheQueryDictionaryEscaped()
        {
            // Binding to port 0 lets the OS pick a free port, which is read and released so
            // HttpListener can take it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using var http = new HttpListener();
            http.Prefixes.Add($"http://127.0.0.1:{port}/");
            http.Start();
            // The server takes one request, answers 200 and hands back the raw URL for the check.
            var received = Task.Run(async () =>
            {
                var context = await http.GetContextAsync();
                var url = context.Request.RawUrl;
                context.Response.StatusCode = 200;
                context.Response.Close();
                return url;
            });

            var response = await new HttpClientWrapper().GetAsync($"http://127.0.0.1:{port}/wp-json/wp/v2/posts",
                new Dictionary<string, string> { { "categories", "76,18" }, { "search", "a b&c" } });

            Assert.True(response.IsSuccessStatusCode);
            // The comma becomes %2C, the space %20 and the ampersand %26, so values cannot split
            // into extra parameters; pairs keep the dictionary's order.
            Assert.Equal("/wp-json/wp/v2/posts?categories=76%2C18&search=a%20b%26c", await received);
        }
    }
}
