/*
 * Drives DataAction.aspx, UploadFile.aspx and the upload API over HTTP against the shared site.
 * Each action's answer is checked first. Then the rows and files the action left behind are
 * checked through the fixture's query helpers. Names come from fresh GUIDs, fixture tables or
 * procedures made per call, so tests sharing the one database and site folder do not see each
 * other's data. Requests block on .Result, so each one has finished before the next assertion
 * reads the database or the disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace JALDERO.Tests
{
    /// <summary>
    /// xUnit hands every class in the "site" collection the same SiteFixture and does not run these
    /// classes in parallel with each other.
    /// </summary>
    [Collection("site")]
    public class DataActionTests
    {
        readonly SiteFixture _site;
        readonly HttpClient _client;

        public DataActionTests(SiteFixture site)
        {
            _site = site;
            // _client is the fixture's default client. Rows saved through it carry the add_user id
            // asserted in the tests below.
            _client = site.Client();
        }

        string Action(string query)
        {
            // Every DataAction call here is a GET read back as text. The query string is appended
            // as given, without escaping.
            return SiteFixture.Get(_client, "DataAction.aspx?" + query);
        }

        string Procedure()
        {
            var name = "p_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Assert.Equal("1", SiteFixture.Exec(_client, "create procedure " + name + " @a nvarchar(10), @b int\r\nas\r\nselect @a as a, @b * 2 as b"));
            return name;
        }

        [Fact]
        public void RunsAStoredProcedureWithItsArgumentsInOrder()
        {
            var name = Procedure();
            // With entity=proc the answer is a status object, and returnValue holds the first
            // value the procedure selects: 'x' for the arguments x,3.
            Assert.Equal("{stuats:1,msg:'1',returnValue:'x'}", Action("action=runProc&entity=proc&procName=" + name + "&parameters=x,3"));
            // With entity=proc2 the rows come back as JSON. b is 8 because the second argument 4
            // reached @b and was doubled, so the comma-separated parameters bind in order and the
            // int comes back as a number.
            Assert.Equal("[{\"a\":\"y\",\"b\":8}]", Action("action=runProc&entity=proc2&procName=" + name + "&parameters=y,4"));
            // An unknown procedure answers stuats:0 together with a message instead of failing the
            // request.
            Assert.StartsWith("{stuats:0,msg:'", Action("action=runProc&entity=proc&procName=p_none&parameters=x"));
            SiteFixture.Exec(_client, "create procedure " + name + "_n\r\nas\r\nselect 'z' as a");
            // A procedure without parameters is called with no parameters field at all.
            Assert.Equal("{stuats:1,msg:'1',returnValue:'z'}", Action("action=runProc&entity=proc&procName=" + name + "_n"));
        }

        [Fact]
        public void ShowsTheScriptOfAProcedureOrView()
        {
            var name = Procedure();
            // Removing \r and turning each \n into \r\n makes the comparison independent of the
            // line endings the site answers with. The expected text ends in a line break after the
            // script.
            Assert.Equal("create procedure " + name + " @a nvarchar(10), @b int\r\nas\r\nselect @a as a, @b * 2 as b\r\n", Action("action=runSpHelp&object=" + name).Replace("\r", "").Replace("\n", "\r\n"));
            // The view belongs to the site's own schema. Only part of its definition is checked.
            Assert.Contains("from t_data_base_dictionary_detail d join t_data_base_dictionary h", Action("action=runSpHelp&object=v_data_base_dictionary_detail"));
        }

        [Fact]
        public void RunsASqlScriptAndKeepsIt()
        {
            // The expectations assume the three fixture rows have qty 1, 2 and 3. So qty < 3
            // deletes two rows, and "2" is the count of affected rows.
            var table = SiteFixture.Table(_client, 3);
            var name = Guid.NewGuid().ToString();
            Assert.Equal("2", SiteFixture.Post(_client, "DataAction.aspx?action=runSqlScript", "sqlScript", "delete from " + table + " where qty < 3", "name", name));
            // The script is kept under the given name together with the id of the user who ran it.
            var kept = SiteFixture.Query(_client, "select script, add_user from t_sys_db_object_script where name='" + name + "'").Single();
            Assert.Equal("delete from " + table + " where qty < 3", kept["script"]);
            Assert.Equal("6f9619ff-8b86-d011-b42d-00c04fc964ff", kept["add_user"]);
            // An empty script answers "" and keeps nothing: the Single check further down still
            // finds one row.
            Assert.Equal("", SiteFixture.Post(_client, "DataAction.aspx?action=runSqlScript", "sqlScript", "", "name", name));
            // The client made with false is refused. The row count of 1 afterwards shows its
            // delete without a where clause never ran.
            Assert.Equal("", SiteFixture.Post(_site.Client(false), "DataAction.aspx?action=runSqlScript", "sqlScript", "delete from " + table, "name", name));
            Assert.Equal(1, SiteFixture.Query(_client, "select * from " + table).Count);
            Assert.Single(SiteFixture.Query(_client, "select * from t_sys_db_object_script where name='" + name + "'"));
        }

        [Fact]
        public void GeneratesTheFormOfATable()
        {
            var table = SiteFixture.Table(_client, 0);
            // Only code gets a caption, so code and qty show the two ways a label is chosen.
            SiteFixture.Exec(_client, "insert into t_set_datagrid (id, entity, name, caption) values (newid(), '" + table + "', 'code', '编码')");
            var html = Action("action=genHTML&table=" + table);
            // The key column id becomes a hidden input.
            Assert.Contains("<input name=\"id\" class=\"mini-hidden\" />", html);
            Assert.Contains("<td class=\"label\">编码</td><td><input name=\"code\" class=\"mini-textbox\"", html);
            // qty has no caption, so its label is the column name. Its spinner input matches the
            // int type the fixture gives the column.
            Assert.Contains("<td class=\"label\">qty</td><td><input name=\"qty\" class=\"mini-spinner\"", html);
        }

        [Fact]
        public void ImportsAnExcelSheet()
        {
            var table = SiteFixture.Table(_client, 0);
            // The action reads the workbook from the site's Upload folder under the name passed in
            // file. Naming it after the table keeps runs apart.
            File.Copy(Path.Combine(_site.Root, "tests", "JALDERO.Tests", "data", "items.xlsx"), Path.Combine(_site.SiteDir, "Upload", table + ".xlsx"));
            Assert.Equal("importSucess", Action("action=CommonDataImport&table=" + table + "&file=" + table + ".xlsx"));
            // The sheet is expected to hold two rows, X1 with 1 and X2 with 2.
            Assert.Equal("X1:1,X2:2", string.Join(",", SiteFixture.Query(_client, "select code, qty from " + table + " order by code").Select(p => p["code"] + ":" + p["qty"])));
        }

        [Fact]
        public void LoadsTheScriptsIntoTheDatabase()
        {
            var name = Guid.NewGuid() + ".js";
            File.WriteAllText(Path.Combine(_site.SiteDir, "Scripts", "AppJs", name), "var loaded = true;");
            // The answer of initScript is ignored. Only the row it writes is checked.
            Action("action=initScript");
            var row = SiteFixture.Query(_client, "select FilePath, ScriptText from Set_Script where FileName='/Scripts/AppJs/" + name + "'").Single();
            // FileName holds the site-relative path while FilePath holds only the bare file name.
            // The asserts depend on this pairing.
            Assert.Equal(name, row["FilePath"]);
            Assert.Equal("var loaded = true;", row["ScriptText"]);
        }

        [Fact]
        public void GivesTheNextNumberOfASequence()
        {
            var name = Guid.NewGuid().ToString("N");
            // A new name starts its plain counter at 1, and the next call gives 2.
            Assert.Equal("1", Action("action=getSequence&para=" + name));
            Assert.Equal("2", Action("action=getSequence&para=" + name));
            var date = DateTime.Now.ToString("yyyyMMdd");
            // The parts after the name are prefix, date format and width, so the answer is PO
            // followed by today's yyyyMMdd and a four-digit count.
            Assert.Equal("PO" + date + "0001", Action("action=getSequence&para=" + name + ",PO,yyyyMMdd,4"));
            Assert.Equal("PO" + date + "0002", Action("action=getSequence&para=" + name + ",PO,yyyyMMdd,4"));
            // With an empty date format no date is written, and width 2 pads the count to SO01.
            // This count starts at 1, and the plain counter goes on at 3 on the next line. So the
            // prefixed forms count apart from the plain one and from each other.
            Assert.Equal("SO01", Action("action=getSequence&para=" + name + ",SO,,2"));
            Assert.Equal("3", Action("action=getSequence&para=" + name));
            // Raises the per-host connection cap to 40 so the 40 requests below really overlap
            // instead of queuing.
            ServicePointManager.FindServicePoint(new Uri(_site.BaseUrl)).ConnectionLimit = 40;
            // Each of the 40 concurrent requests uses a separate client and the same fresh
            // sequence name+"p".
            var numbers = Enumerable.Range(0, 40).Select(i => _site.Client(false).GetStringAsync("DataAction.aspx?action=getSequence&para=" + name + "p")).ToList();
            // Sorted, the answers must be exactly 1 to 40: no number may be handed out twice or
            // skipped under concurrency.
            Assert.Equal(Enumerable.Range(1, 40), numbers.Select(p => int.Parse(p.Result)).OrderBy(p => p));
        }

        static MultipartFormDataContent Multipart(string name, byte[] content)
        {
            // The bytes go in a multipart form field named "file" carrying the given file name.
            return new MultipartFormDataContent { { new ByteArrayContent(content), "file", name } };
        }

        string Upload(string query, string name, byte[] content)
        {
            return _client.PostAsync("UploadFile.aspx?" + query, Multipart(name, content)).Result.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void UploadsAFileAndKeepsItsRow()
        {
            var id = Guid.NewGuid().ToString();
            // The answer describes the stored file as a JSON object, parsed here into a
            // dictionary.
            var row = SiteFixture.Object(Upload("action=upload&entity=t_doc&field=photo&id=" + id + "&function_id=" + id, "a.txt", new byte[] { 65, 66 }));
            // Files go under /upload/<entity>/<today as yyyyMMdd>. The stored name in row["name"]
            // is appended to that path to find the file on disk.
            Assert.Equal("/upload/t_doc/" + DateTime.Now.ToString("yyyyMMdd"), row["path"]);
            Assert.Equal("AB", File.ReadAllText(_site.SiteDir + row["path"] + "/" + row["name"]));
            var kept = SiteFixture.Query(_client, "select source_file_name, ext, size, field, function_id, add_user from t_sys_files where id='" + row["id"] + "'").Single();
            // Values come in the order of the select. ext has no dot, and size is the byte count,
            // 2 for "AB".
            Assert.Equal(new object[] { "a.txt", "txt", 2, "photo", id, "6f9619ff-8b86-d011-b42d-00c04fc964ff" }, kept.Values);
            // A name without an extension gives an empty ext rather than an error.
            Assert.Equal("", SiteFixture.Object(Upload("action=upload&entity=t_doc", "README", new byte[] { 65 }))["ext"]);
        }

        [Fact]
        public void UploadImportsASheetAndRefusesForbiddenExtensions()
        {
            var table = SiteFixture.Table(_client, 0);
            var sheet = File.ReadAllBytes(Path.Combine(_site.Root, "tests", "JALDERO.Tests", "data", "items.xlsx"));
            // action=import loads the sheet straight into the entity's table: the two sheet rows
            // appear there.
            Assert.Equal("import", SiteFixture.Object(Upload("action=import&entity=" + table, "items.xlsx", sheet))["action_code"]);
            Assert.Equal(2, SiteFixture.Query(_client, "select * from " + table).Count);
            // PHP is upper case, so the extension check is expected to ignore case.
            foreach (var name in new[] { "a.exe", "b.aspx", "c.PHP", "d.html", "e.ashx" })
            {
                Assert.Equal("no file", Upload("action=upload&entity=" + table, name, new byte[] { 1 }));
            }
            // A post without any file part gets the same "no file" answer.
            Assert.Equal("no file", _client.PostAsync("UploadFile.aspx?action=upload&entity=" + table, new MultipartFormDataContent()).Result.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void UploadsThroughTheApi()
        {
            var name = Guid.NewGuid() + ".txt";
            // The API answers a JSON string: "0" on success, "" when it refuses.
            Assert.Equal("\"0\"", _client.PostAsync("api/UploadApi", Multipart(name, new byte[] { 67 })).Result.Content.ReadAsStringAsync().Result);
            Assert.Equal("C", File.ReadAllText(Path.Combine(_site.SiteDir, "Content", "uploads", name)));
            // The answer is not read here. The GetFiles check below shows this upload left no
            // file.
            _site.Client(false).PostAsync("api/UploadApi", Multipart("a" + name, new byte[] { 67 })).Wait();
            Assert.Equal("\"\"", _client.PostAsync("api/UploadApi", Multipart(name + ".aspx", new byte[] { 67 })).Result.Content.ReadAsStringAsync().Result);
            // The pattern *name* matches name, "a"+name and name+".aspx", so the refused .aspx
            // upload and the false client's upload must both be absent.
            Assert.Equal(new[] { name }, Directory.GetFiles(Path.Combine(_site.SiteDir, "Content", "uploads"), "*" + name + "*").Select(Path.GetFileName));
            Assert.Equal("\"\"", _client.PostAsync("api/UploadApi", new MultipartFormDataContent()).Result.Content.ReadAsStringAsync().Result);
        }
    }
}
