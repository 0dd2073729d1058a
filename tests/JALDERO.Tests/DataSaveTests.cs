/*
 * Checks DataSave.aspx by saving through it and then reading the database or disk directly. It
 * covers inserts, updates, deletes by key, master rows with detail rows, batches, single-field
 * updates, list templates and file writes. Row data is sent as JSON, either escaped into the query
 * string by Save or posted in a json form field; the posted requests carry flag=1. Most tests work
 * under a fresh GUID entity name or a fixture table, so their counts and captions include only
 * their own rows.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace JALDERO.Tests
{
    [Collection("site")]
    public class DataSaveTests
    {
        readonly SiteFixture _site;
        readonly HttpClient _client;

        public DataSaveTests(SiteFixture site)
        {
            _site = site;
            _client = site.Client();
        }

        string Save(string query, string json)
        {
            // EscapeDataString keeps the JSON's braces, quotes, commas and [@@@] separators intact
            // inside the query string.
            return SiteFixture.Get(_client, "DataSave.aspx?" + query + "&json=" + Uri.EscapeDataString(json));
        }

        string Captions(string entity)
        {
            // Captions are sorted before joining, so the result does not depend on row order. It
            // is "" when the entity has no rows.
            return string.Join(",", SiteFixture.Query(_client, "select caption from t_set_datagrid where entity='" + entity + "' order by caption").Select(p => p["caption"]));
        }

        [Fact]
        public void SavesAnEntityAndLogsIt()
        {
            var entity = Guid.NewGuid().ToString();
            Assert.Equal("1", Save("action=insert&entity=t_set_datagrid", "{\"entity\":\"" + entity + "\",\"name\":\"a\",\"caption\":\"A\"}"));
            // The same insert posted as a form field with flag=1 answers "1" like the GET form.
            Assert.Equal("1", SiteFixture.Post(_client, "DataSave.aspx?action=insert&entity=t_set_datagrid&flag=1", "json", "{\"entity\":\"" + entity + "\",\"name\":\"b\",\"caption\":\"B\"}"));
            // Single fails the test if the insert made more than one row named a.
            var row = SiteFixture.Query(_client, "select id, add_user, add_time from t_set_datagrid where entity='" + entity + "' and name='a'").Single();
            Assert.Equal("6f9619ff-8b86-d011-b42d-00c04fc964ff", row["add_user"]);
            // add_time must be filled in by the save even though the JSON never sent it.
            Assert.NotEqual("", row["add_time"]);
            // An update is addressed by id. Only the caption changes here.
            Assert.Equal("1", Save("action=update&entity=t_set_datagrid", "{\"id\":\"" + row["id"] + "\",\"entity\":\"" + entity + "\",\"name\":\"a\",\"caption\":\"A2\"}"));
            Assert.Equal("A2,B", Captions(entity));
            // An empty action on t_set_entity with no id inserts, as the next query finds the row.
            Assert.Equal("1", Save("action=&entity=t_set_entity", "{\"table_name\":\"" + entity + "\",\"edit_page\":\"a.html\"}"));
            var id = SiteFixture.Query(_client, "select id from t_set_entity where table_name='" + entity + "'").Single()["id"];
            Assert.Equal("1", Save("action=update&entity=t_set_entity", "{\"id\":\"" + id + "\",\"table_name\":\"" + entity + "\",\"edit_page\":\"b.html\"}"));
            Assert.Equal("b.html", SiteFixture.Query(_client, "select edit_page from t_set_entity where table_name='" + entity + "'").Single()["edit_page"]);
            // Five logged actions carry this GUID: the inserts of a and b, the update of a, and
            // the t_set_entity insert and update.
            Assert.Equal(5, SiteFixture.Query(_client, "select action from t_sys_data_log where content like '%" + entity + "%'").Count);
        }

        [Fact]
        public void WithoutActionInsertsANewKeyAndUpdatesAnOldOne()
        {
            var entity = Guid.NewGuid().ToString();
            // No id in the JSON, so the empty action inserts.
            Assert.Equal("1", Save("action=&entity=t_set_datagrid", "{\"entity\":\"" + entity + "\",\"name\":\"a\",\"caption\":\"A\"}"));
            var id = SiteFixture.Query(_client, "select id from t_set_datagrid where entity='" + entity + "'").Single()["id"];
            // This time the existing id is sent, so the same empty action updates: only A2
            // remains.
            Assert.Equal("1", Save("action=&entity=t_set_datagrid", "{\"id\":\"" + id + "\",\"entity\":\"" + entity + "\",\"name\":\"a\",\"caption\":\"A2\"}"));
            Assert.Equal("A2", Captions(entity));
        }

        [Fact]
        public void AFailedCheckAnswersItsMessageAndSavesNothing()
        {
            var entity = Guid.NewGuid().ToString();
            // A missing name is refused with a message that starts with the field's name.
            Assert.Equal("name不能为空!", Save("action=insert&entity=t_set_datagrid", "{\"entity\":\"" + entity + "\",\"caption\":\"A\"}"));
            // 101 characters is one more than the caption limit of 100, and that limit appears in
            // the message.
            Assert.Equal("caption长度不能超过100!", Save("action=insert&entity=t_set_datagrid", "{\"entity\":\"" + entity + "\",\"name\":\"a\",\"caption\":\"" + new string('x', 101) + "\"}"));
            // The fixture table is used here because its code column is required. This row is not
            // under entity, so the next check does not see it.
            Assert.Equal("code不能为空!", Save("action=insert&entity=" + SiteFixture.Table(_client, 0), "{\"qty\":1}"));
            // None of the refused inserts left a row under entity.
            Assert.Equal("", Captions(entity));
        }

        [Fact]
        public void DeletesEntitiesByKeys()
        {
            var entity = Guid.NewGuid().ToString();
            foreach (var name in new[] { "a", "b", "c" })
            {
                // The answers are not checked. The three rows are looked up by entity next.
                Save("action=insert&entity=t_set_datagrid", "{\"entity\":\"" + entity + "\",\"name\":\"" + name + "\",\"caption\":\"" + name + "\"}");
            }
            // Sorting by name makes ids[0], ids[1] and ids[2] the rows a, b and c.
            var ids = SiteFixture.Query(_client, "select id from t_set_datagrid where entity='" + entity + "' order by name").Select(p => p["id"]).ToList();
            // json carries several comma-separated ids to delete at once, removing a and b.
            Assert.Equal("1", SiteFixture.Get(_client, "DataSave.aspx?action=delete&entity=t_set_datagrid&json=" + ids[0] + "," + ids[1]));
            Assert.Equal("c", Captions(entity));
            // The id form deletes a single row.
            Assert.Equal("1", SiteFixture.Get(_client, "DataSave.aspx?action=delete&entity=t_set_datagrid&id=" + ids[2]));
            Assert.Equal("", Captions(entity));
        }

        [Fact]
        public void SavesAMasterRowWithItsDetailRows()
        {
            var master = SiteFixture.Table(_client, 0);
            var detail = master + "_d";
            // Each detail row references its master through master_id, so a master cannot be
            // deleted while it has detail rows.
            SiteFixture.Exec(_client, "create table " + detail + " (id uniqueidentifier not null primary key, master_id uniqueidentifier not null references " + master + " (id), name nvarchar(20) null)");
            // This form row names the detail table for this master through DetailsTableName.
            SiteFixture.Exec(_client, "insert into t_sys_custom_define_form (id, code, master_table, detail_json) values (newid(), 'f', '" + master + "', '[{\"DetailsTableName\":\"" + detail + "\"}]')");
            var id = Guid.NewGuid().ToString();
            // Reads this master's detail names, sorted.
            Func<string> names = () => string.Join(",", SiteFixture.Query(_client, "select name from " + detail + " where master_id='" + id + "' order by name").Select(p => p["name"]));
            // The master JSON, the [@@@] separator and then the detail array. An empty detail id
            // asks for a new key.
            Assert.Equal("1", Save("action=insert&entity=" + master, "{\"id\":\"" + id + "\",\"code\":\"M\"}[@@@][{\"id\":\"\",\"master_id\":\"" + id + "\",\"name\":\"a\"},{\"id\":\"\",\"master_id\":\"" + id + "\",\"name\":\"b\"}]"));
            Assert.Equal("a,b", names());
            // After an update that sends only c, names() gives "c", so the old detail rows a and b
            // were replaced, not kept.
            Assert.Equal("1", Save("action=update&entity=" + master, "{\"id\":\"" + id + "\",\"code\":\"M2\"}[@@@][{\"id\":\"\",\"master_id\":\"" + id + "\",\"name\":\"c\"}]"));
            // The master still has detail row c, so its delete is refused by the foreign key. The
            // answer carries the database's error text.
            Assert.Contains("FOREIGN KEY constraint failed", SiteFixture.Get(_client, "DataSave.aspx?action=delete&entity=" + master + "&id=" + id));
            Assert.Equal("c", names());
            // The failed delete left both the detail row and the updated master code untouched.
            Assert.Equal("M2", SiteFixture.Query(_client, "select code from " + master)[0]["code"]);
            // Deleting the detail row by its own id works and empties the list.
            Assert.Equal("1", SiteFixture.Get(_client, "DataSave.aspx?action=delete&entity=" + detail + "&id=" + SiteFixture.Query(_client, "select id from " + detail)[0]["id"]));
            Assert.Equal("", names());
        }

        [Fact]
        public void SavesBatchesAndSingleFields()
        {
            // One fixture row, whose id becomes the row deleted by the batch.
            var table = SiteFixture.Table(_client, 1);
            var old = SiteFixture.Query(_client, "select id from " + table)[0]["id"];
            // deleted lists rows to remove, each with its table, key field and key value.
            var deleted = "[{\"table\":\"" + table + "\",\"key_field\":\"id\",\"key_value\":\"" + old + "\"}]";
            // The batch inserts B1 and B2 (B2 with an empty qty) and removes old in the same
            // request.
            Assert.Equal("1", SiteFixture.Post(_client, "DataSave.aspx?action=batch&flag=1&entity=" + table, "json", "[{\"id\":\"\",\"code\":\"B1\",\"qty\":1},{\"id\":\"\",\"code\":\"B2\",\"qty\":\"\"}]", "deleted", deleted));
            var other = SiteFixture.Table(_client, 0);
            var tables = table + ":" + other;
            // entity and table both name two tables joined by ":". The object before [@@@] goes to
            // the first table, and the array after it goes to the second.
            Assert.Equal("1", SiteFixture.Post(_client, "DataSave.aspx?action=mutibatchsave&flag=1&entity=" + tables + "&table=" + tables, "json", "{\"id\":\"\",\"code\":\"B3\"}[@@@][{\"id\":\"\",\"code\":\"O1\"},{\"id\":\"\",\"code\":\"O2\"}]"));
            // B1, B2 and B3 are there and old is gone.
            Assert.Equal("B1,B2,B3", string.Join(",", SiteFixture.Query(_client, "select code from " + table + " order by code").Select(p => p["code"])));
            Assert.Equal(2, SiteFixture.Query(_client, "select code from " + other).Count);
            var ids = string.Join(",", SiteFixture.Query(_client, "select id from " + table + " where code<>'B3'").Select(p => p["id"]));
            // singleupdate writes value into field for each id in json: here B1 and B2.
            Assert.Equal("1", SiteFixture.Get(_client, "DataSave.aspx?action=singleupdate&entity=" + table + "&field=qty&value=7&json=" + ids));
            // In code order B1 and B2 read 7. B3 never got a qty, so its null shows as an empty
            // string.
            Assert.Equal("7,7,", string.Join(",", SiteFixture.Query(_client, "select qty from " + table + " order by code").Select(p => p["qty"])));
            // 21 characters is one over the code limit of 20.
            Assert.Equal("code长度不能超过20!", SiteFixture.Post(_client, "DataSave.aspx?action=batch&flag=1&entity=" + table, "json", "[{\"id\":\"\",\"code\":\"" + new string('x', 21) + "\"},{\"id\":\"\",\"code\":\"B4\"}]"));
            // Still three rows: the valid B4 in the refused batch was not saved either.
            Assert.Equal(3, SiteFixture.Query(_client, "select code from " + table).Count);
            // order is a reserved word, so the setup SQL brackets it.
            SiteFixture.Exec(_client, "create table " + table + "_o (id uniqueidentifier not null primary key, [order] int null)");
            SiteFixture.Exec(_client, "insert into " + table + "_o (id, [order]) values ('" + old + "', 1)");
            // The request names the field as plain order, and the update is still expected to
            // reach the column.
            Assert.Equal("1", SiteFixture.Get(_client, "DataSave.aspx?action=singleupdate&entity=" + table + "_o&field=order&value=2&json=" + old));
            // The query result keys the column as order, without brackets.
            Assert.Equal(2, SiteFixture.Query(_client, "select [order] from " + table + "_o")[0]["order"]);
        }

        [Fact]
        public void MakesTheListTemplateOfATable()
        {
            var table = SiteFixture.Table(_client, 0);
            Assert.Equal("1", SiteFixture.Get(_client, "DataSave.aspx?action=InitDataListTemplate&entity=" + table));
            // Rows are read in their sort order, which is expected to follow the table's column
            // order.
            var rows = SiteFixture.Query(_client, "select name, data_type, is_visiable from t_set_datagrid where entity='" + table + "' order by sort");
            // One row per column, with its type name.
            Assert.Equal("id:uniqueidentifier,code:nvarchar,qty:int", string.Join(",", rows.Select(p => p["name"] + ":" + p["data_type"])));
            Assert.All(rows, p => Assert.Equal("Y", p["is_visiable"]));
        }

        [Fact]
        public void CreatesAndDeletesAFile()
        {
            var name = Guid.NewGuid() + ".js";
            // An absolute folder inside the site, with a trailing slash because path and file are
            // joined directly.
            var folder = Path.Combine(_site.SiteDir, "Scripts", "AppJs") + "/";
            SiteFixture.Post(_client, "DataSave.aspx?action=createFile", "path", folder, "file", name, "content", "var a = 1;");
            Assert.Equal("var a = 1;", File.ReadAllText(folder + name));
            var outside = Path.GetDirectoryName(_site.SiteDir) + "/";
            // The site folder's parent lies outside the site. The next line expects nothing
            // written there.
            SiteFixture.Post(_client, "DataSave.aspx?action=createFile", "path", outside, "file", name, "content", "var a = 1;");
            Assert.False(File.Exists(outside + name));
            // deleteFile takes a site-relative folder rather than the absolute path used to create
            // the file.
            SiteFixture.Get(_client, "DataSave.aspx?action=deleteFile&path=/Scripts/AppJs/&file=" + name);
            Assert.False(File.Exists(folder + name));
        }
    }
}
