/*
 * Runs a private copy of the site for the tests and gives them small HTTP helpers. The constructor
 * finds the folder holding JALDERO.sln, copies site/ into a new temp folder while leaving out .db
 * files, picks two free loopback ports and runs "run.sh start" with them in the environment.
 * Dispose runs "run.sh stop" and deletes the temp folder. Through SiteCollection, xUnit creates
 * one fixture for every class in the "site" collection. The static helpers post forms, run SQL and
 * read JSON rows through the site's own pages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Web.Script.Serialization;
using Xunit;

namespace JALDERO.Tests
{
    /// <summary>
    /// Starts the built site (a copy of site/ with a fresh database) with run.sh on free ports, and stops it at the end.
    /// </summary>
    public class SiteFixture : IDisposable
    {
        public readonly string Root;
        public readonly string SiteDir;
        public readonly string BaseUrl;
        readonly string _workDir;
        readonly Dictionary<string, string> _env = new Dictionary<string, string>();

        public SiteFixture()
        {
            Root = AppDomain.CurrentDomain.BaseDirectory;
            // The walk climbs one folder at a time from the test binaries until it reaches the
            // folder that holds the solution file.
            while (!File.Exists(Path.Combine(Root, "JALDERO.sln")))
            {
                Root = Path.GetDirectoryName(Root);
            }
            _workDir = Path.Combine(Path.GetTempPath(), "jaldero-test-" + Guid.NewGuid().ToString("N"));
            SiteDir = Path.Combine(_workDir, "site");
            // Leaving out .db files is what makes the copy start with a fresh database.
            Copy(Path.Combine(Root, "site"), SiteDir);
            var port = FreePort();
            _env["PORT"] = port.ToString();
            // PORT is the HTTP port used in BaseUrl, and FCGI_PORT is a second free port that is
            // only handed to run.sh.
            _env["FCGI_PORT"] = FreePort().ToString();
            _env["SITE"] = SiteDir;
            _env["RUN_DIR"] = Path.Combine(_workDir, "run");
            BaseUrl = "http://127.0.0.1:" + port + "/";
            // Starting comes last, because RunScript passes every entry of _env that the lines
            // above set.
            RunScript("start");
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
            {
                if (!file.EndsWith(".db"))
                {
                    File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
                }
            }
            foreach (var dir in Directory.GetDirectories(from))
            {
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
            }
        }

        static int FreePort()
        {
            // Port 0 lets the OS choose a free port. The listener is stopped at once, so only the
            // number is kept.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        void RunScript(string action)
        {
            var info = new ProcessStartInfo("bash", "run.sh " + action) { WorkingDirectory = Root, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var item in _env)
            {
                info.EnvironmentVariables[item.Key] = item.Value;
            }
            using (var process = Process.Start(info))
            {
                // Both streams are read to the end before WaitForExit, and the combined text goes
                // into the failure message when run.sh exits non-zero.
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, "run.sh " + action + ": " + output);
            }
        }

        public void Dispose()
        {
            RunScript("stop");
            // The delete is recursive, so it removes the copied site, its database and the run
            // folder together.
            Directory.Delete(_workDir, true);
        }

        /// <summary>
        /// A client with its own cookies; logged in as the seeded admin unless login is false.
        /// </summary>
        public HttpClient Client(bool login = true)
        {
            // A new cookie container gives each client a separate session, and turning off
            // auto-redirect leaves 302 responses for the tests to inspect.
            var client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false }) { BaseAddress = new Uri(BaseUrl) };
            if (login)
            {
                // The login page answers "1" on success, so any other body fails the fixture at
                // once.
                Assert.Equal("1", Post(client, "Login.aspx?action=login", "username", "admin", "password", "admin"));
            }
            return client;
        }

        public static string Get(HttpClient client, string url)
        {
            // GetStringAsync throws on an error status, while Post returns the body whatever the
            // status is.
            return client.GetStringAsync(url).Result;
        }

        public static string Post(HttpClient client, string url, params string[] fields)
        {
            var form = new List<KeyValuePair<string, string>>();
            // fields alternate name and value: ("username", "admin") becomes username=admin. An
            // odd count makes fields[i + 1] run past the end and throw.
            for (var i = 0; i < fields.Length; i += 2)
            {
                form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
            }
            var response = client.PostAsync(url, new FormUrlEncodedContent(form)).Result;
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Runs SQL through DataAction's runSqlScript.
        /// </summary>
        public static string Exec(HttpClient client, string sql)
        {
            // The reply body is returned unchecked, so a failed statement shows up only in later
            // assertions.
            return Post(client, "DataAction.aspx?action=runSqlScript", "sqlScript", sql, "name", "test");
        }

        /// <summary>
        /// Rows of a select, through DataTableJSONList's action=sql.
        /// </summary>
        public static List<Dictionary<string, object>> Query(HttpClient client, string sql)
        {
            // Only the sql field matters to the tests, and the entity and code arguments are fixed
            // at none. The reply is parsed as an array of row objects.
            return Rows(Post(client, "DataTableJSONList.aspx?action=sql&entity=none&code=none", "sql", sql));
        }

        public static List<Dictionary<string, object>> Rows(string json)
        {
            return new JavaScriptSerializer().Deserialize<List<Dictionary<string, object>>>(json);
        }

        public static Dictionary<string, object> Object(string json)
        {
            return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
        }

        /// <summary>
        /// A new table t_test_... (id, code, qty) holding the rows C1..Cn with qty 1..n.
        /// </summary>
        public static string Table(HttpClient client, int rows)
        {
            // The name is t_test_ plus the first 8 hex digits of a new GUID. With rows 2 the table
            // holds C1 with qty 1 and C2 with qty 2, and with rows 0 it is empty.
            var name = "t_test_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Exec(client, string.Format("create table {0} (id uniqueidentifier not null primary key, code nvarchar(20) not null, qty int null)", name));
            for (var i = 1; i <= rows; i++)
            {
                Exec(client, string.Format("insert into {0} (id, code, qty) values (newid(), 'C{1}', {1})", name, i));
            }
            return name;
        }
    }

    /// <summary>
    /// Ties the collection name "site" to one shared SiteFixture. xUnit does not run tests of the
    /// same collection in parallel, so they all use the same site and database one after another.
    /// </summary>
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }
}
