/*
 * Exercises the listing endpoints DataTableJSONList.aspx and JSONList.aspx. It covers paging,
 * sorting, search, answer formats, Excel export, data rights, configured and posted SQL, chart
 * data, folder listings and the page cache. List posts optional form pairs and parses the answer
 * into a dictionary, and Codes reduces a parsed list to its code values in order. The expected
 * codes assume that Table(_client, n) holds rows C1 to Cn with qty 1 to n, so sorting and
 * filtering by qty pick predictable rows.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace JALDERO.Tests
{
    [Collection("site")]
    public class ListTests
    {
        readonly SiteFixture _site;
        readonly HttpClient _client;

        public ListTests(SiteFixture site)
        {
            _site = site;
            _client = site.Client();
        }

        Dictionary<string, object> List(string query, params string[] form)
        {
            // form is passed on as alternating field names and values.
            return SiteFixture.Object(SiteFixture.Post(_client, "DataTableJSONList.aspx?" + query, form));
        }

        static string Codes(Dictionary<string, object> list, string flag = "data")
        {
            // Parsed JSON arrays come back as ArrayList of dictionaries. flag picks the key that
            // holds them, "data" or "rows".
            return string.Join(",", ((ArrayList)list[flag]).Cast<Dictionary<string, object>>().Select(p => p["code"]));
        }

        [Fact]
        public void ListsTheRowsOfATableAndOfAnEntity()
        {
            var table = SiteFixture.Table(_client, 3);
            // desc=No gives ascending order, and total counts all rows.
            var list = List("entity=" + table + "&order=qty&desc=No");
            Assert.Equal(3, list["total"]);
            Assert.Equal("C1,C2,C3", Codes(list));
            SiteFixture.Exec(_client, "insert into t_set_datagrid (id, entity, name, caption) values (newid(), '" + table + "', 'code', 'Code')");
            // condition is applied as a where clause on the listed entity.
            Assert.Equal(1, List("entity=t_set_datagrid&condition=entity='" + table + "'")["total"]);
            SiteFixture.Exec(_client, "insert into " + table + " (id, code, qty) values (newid(), 'annulled', 4)");
            // customCondition qty>2 keeps C3 and the new row with qty 4, which sorts last.
            Assert.Equal("C3,annulled", Codes(List("entity=" + table + "&order=qty&desc=No&customCondition=qty>2")));
        }

        [Fact]
        public void PagesAreOneBasedInEveryForm()
        {
            var table = SiteFixture.Table(_client, 5);
            // pageindex is one-based: page 2 of size 2 holds rows 3 and 4.
            Assert.Equal("C3,C4", Codes(List("entity=" + table + "&pageindex=2&pagesize=2&order=qty&desc=No")));
            // Page 3 of size 2 holds only the fifth row.
            Assert.Equal("C5", Codes(List("entity=" + table + "&pageindex=3&pagesize=2&order=qty&desc=No")));
            // With datagrid=true, page and rows give the same paging.
            Assert.Equal("C3,C4", Codes(List("entity=" + table + "&page=2&rows=2&datagrid=true&order=qty&desc=No")));
            // With no page given, the first page is answered.
            Assert.Equal("C1,C2", Codes(List("entity=" + table + "&datagrid=true&pagesize=2&order=qty&desc=No")));
            // onlyTotal counts all five rows whatever pageindex and pagesize say.
            Assert.Equal("[{\"total\":5}]", SiteFixture.Get(_client, "DataTableJSONList.aspx?entity=" + table + "&onlyTotal=true&pageindex=1&pagesize=2"));
        }

        [Fact]
        public void SortsByOrderOrSortFieldAndSearchesTheFields()
        {
            var table = SiteFixture.Table(_client, 3);
            // Without desc, order sorts descending.
            Assert.Equal("C3,C2,C1", Codes(List("entity=" + table + "&order=qty")));
            // sortField and sortOrder take precedence over order.
            Assert.Equal("C1,C2,C3", Codes(List("entity=" + table + "&order=code", "sortField", "qty", "sortOrder", "asc")));
            Assert.Equal("C3,C2,C1", Codes(List("entity=" + table, "sortField", "qty", "sortOrder", "desc")));
            // The key is trimmed and matched against each field listed in field, which leaves only
            // C2.
            Assert.Equal("C2", Codes(List("entity=" + table + "&field=code,qty", "key", " C2 ")));
            SiteFixture.Exec(_client, "create table " + table + "_o (id uniqueidentifier not null primary key, code nvarchar(20) null, [order] int null)");
            SiteFixture.Exec(_client, "insert into " + table + "_o (id, code, [order]) values (newid(), 'A1', 2), (newid(), 'A2', 1), (newid(), 'B', 3)");
            // Key A matches A1 and A2 but not B. totalfields asks for aggregates of order.
            var list = List("entity=" + table + "_o&order=order&desc=No&field=code,order&key=A&totalfields=order");
            // In ascending order, A2 (order 1) comes before A1 (order 2).
            Assert.Equal("A2,A1", Codes(list));
            // max_order is 2, not B's 3, so aggregates cover only the rows the search kept.
            Assert.Equal(2, ((Dictionary<string, object>)((ArrayList)list["totaldata"])[0])["max_order"]);
        }

        [Fact]
        public void AnswersInTheRequestedFormat()
        {
            var table = SiteFixture.Table(_client, 2);
            // type=1 answers a plain array. With no desc the order is descending.
            Assert.Equal("C2,C1", string.Join(",", SiteFixture.Rows(SiteFixture.Get(_client, "DataTableJSONList.aspx?type=1&order=qty&entity=" + table)).Select(p => p["code"])));
            // type=2 answers a JavaScript assignment to _Data plus the table name, with total as a
            // string.
            Assert.StartsWith("var _Data" + table + " = {\"total\":\"2\",\"data\":[", SiteFixture.Get(_client, "DataTableJSONList.aspx?type=2&entity=" + table));
            // datagrid_type=easy puts the rows under "rows" and adds a footer.
            var easy = List("entity=" + table + "&datagrid_type=easy&totalfields=qty&order=qty&desc=No");
            Assert.Equal("C1,C2", Codes(easy, "rows"));
            var footer = (Dictionary<string, object>)((ArrayList)easy["footer"])[0];
            // For C1 and C2 the footer has 2 records, max 2, min 1 and sum 1+2=3.
            Assert.Equal(new object[] { 2, 2, 1, 3 }, new[] { footer["records"], footer["max_qty"], footer["min_qty"], footer["sum_qty"] });
            // Without easy and totalfields, no footer key is added.
            Assert.False(List("entity=" + table).ContainsKey("footer"));
        }

        [Fact]
        public void ExportsExcelWithTheCaptions()
        {
            var table = SiteFixture.Table(_client, 1);
            SiteFixture.Exec(_client, "insert into t_set_datagrid (id, entity, name, caption) values (newid(), '" + table + "', 'code', '编码')");
            // type=3 answers an HTML table sent as an Excel download.
            var response = _client.GetAsync("DataTableJSONList.aspx?type=3&entity=" + table).Result;
            Assert.Equal("application/vnd.ms-excel", response.Content.Headers.ContentType.MediaType);
            var html = response.Content.ReadAsStringAsync().Result;
            // The header uses the caption where one is configured (code) and the column name
            // elsewhere.
            Assert.StartsWith("<table><th><td>id</td><td>编码</td><td>qty</td></th><tr>", html);
            Assert.Contains("<td>C1</td><td>1</td></tr></table>", html);
        }

        [Fact]
        public void NarrowsTheRowsByTheUsersDataRight()
        {
            var table = SiteFixture.Table(_client, 4);
            // A data right for _client's user id with no function_id limits this table to qty > 2.
            SiteFixture.Exec(_client, "insert into t_sys_data_right (id, user_id, function_id, entity, condition) values (newid(), '6f9619ff-8b86-d011-b42d-00c04fc964ff', null, '" + table + "', 'qty > 2')");
            // The right alone leaves C3 and C4.
            Assert.Equal("C3,C4", Codes(List("entity=" + table + "&order=qty&desc=No")));
            // A request condition narrows the rows further.
            Assert.Equal("C4", Codes(List("entity=" + table + "&condition=qty>3")));
            // Only C4 comes back, so the or in the request condition cannot reach past the right:
            // C1 stays hidden.
            Assert.Equal("C4", Codes(List("entity=" + table + "&condition=" + System.Uri.EscapeDataString("qty=1 or qty=4"))));
            SiteFixture.Exec(_client, "insert into t_sys_datagrid_sql (id, entity, code, select_sql) values (newid(), '" + table + "', 'all', 'select code, qty from " + table + " order by qty')");
            // A configured query that selects every row is narrowed by the same right.
            Assert.Equal("C3,C4", string.Join(",", SiteFixture.Rows(SiteFixture.Post(_client, "DataTableJSONList.aspx?action=sql&entity=" + table + "&code=all")).Select(p => p["code"])));
        }

        [Fact]
        public void RunsTheConfiguredOrPostedQuery()
        {
            var table = SiteFixture.Table(_client, 3);
            // The doubled quotes become single quotes in the stored SQL, so @UserName sits inside
            // a literal while @minqty is bare.
            SiteFixture.Exec(_client, "insert into t_sys_datagrid_sql (id, entity, code, select_sql) values (newid(), '" + table + "', 'big', 'select code, ''@UserName'' as who from " + table + " where qty >= @minqty order by qty')");
            // The posted form field minqty fills @minqty, giving qty >= 2.
            var rows = SiteFixture.Rows(SiteFixture.Post(_client, "DataTableJSONList.aspx?action=sql&entity=" + table + "&code=big", "minqty", "2"));
            Assert.Equal("C2,C3", string.Join(",", rows.Select(p => p["code"])));
            // @UserName is replaced with the name of _client's user.
            Assert.Equal("admin", rows[0]["who"]);
            Assert.Equal(3, SiteFixture.Query(_client, "select count(*) as n from " + table)[0]["n"]);
            SiteFixture.Exec(_client, "insert into t_sys_datagrid_sql (id, entity, code, select_sql) values (newid(), '" + table + "', 'other', 'select code from " + table + " where code <> ''@name'' and qty < @maxqty')");
            // O'Neil contains a quote, and the query still runs. qty < 2 leaves C1.
            Assert.Equal("C1", SiteFixture.Rows(SiteFixture.Post(_client, "DataTableJSONList.aspx?action=sql&entity=" + table + "&code=other", "name", "O'Neil", "maxqty", "2")).Single()["code"]);
            // A posted query that writes or drops is answered with an empty result. The count on
            // the next lines confirms the table is untouched.
            foreach (var sql in new[] { "delete from " + table, "DELETE FROM " + table, "update " + table + " set qty = 0", "drop table " + table, "insert into " + table + " (id, code) values (newid(), 'x')" })
            {
                Assert.Equal("{rows:0,data:[]}", SiteFixture.Post(_client, "DataTableJSONList.aspx?action=sql&entity=x&code=x", "sql", sql));
            }
            Assert.Equal(3, SiteFixture.Query(_client, "select count(*) as n from " + table)[0]["n"]);
        }

        [Fact]
        public void GivesANewInstanceWithAKey()
        {
            var table = SiteFixture.Table(_client, 0);
            var instance = SiteFixture.Object(SiteFixture.Get(_client, "DataTableJSONList.aspx?action=getInstance&entity=" + table));
            // The keys follow the table's column order.
            Assert.Equal(new[] { "id", "code", "qty" }, instance.Keys);
            // The new instance's id is a freshly made GUID in text form.
            Assert.Matches("^[0-9a-f-]{36}$", (string)instance["id"]);
        }

        [Fact]
        public void ListsTheSiteFoldersAndTheFilesOfAFolder()
        {
            var dirs = SiteFixture.Rows(SiteFixture.Get(_client, "DataTableJSONList.aspx?action=getdirs"));
            var appData = dirs.Single(p => (string)p["text"] == "App_Data");
            // The id of a folder node from getdirs is passed back as the path for getfiles.
            var files = SiteFixture.Rows(SiteFixture.Get(_client, "DataTableJSONList.aspx?action=getfiles&path=" + System.Uri.EscapeDataString((string)appData["id"])));
            Assert.Contains(files, p => (string)p["name"] == "schema.sql");
        }

        [Fact]
        public void GivesChartDataByCode()
        {
            var table = SiteFixture.Table(_client, 3);
            // data_source is the chart's SQL. @min is filled from the query string.
            SiteFixture.Exec(_client, "insert into t_sys_chart_report_setting (id, code, data_source) values (newid(), '" + table + "', 'select code from " + table + " where qty > @min order by qty')");
            Assert.Equal("[{\"code\":\"C3\"}]", SiteFixture.Get(_client, "DataTableJSONList.aspx?action=getChartData&min=2&chartcode=" + table));
            // An unknown chart code gets an empty answer, not an error.
            Assert.Equal("{rows:0,data:[]}", SiteFixture.Get(_client, "DataTableJSONList.aspx?action=getChartData&chartcode=none"));
            SiteFixture.Exec(_client, "insert into t_sys_chart_report_setting (id, code, data_source) values (newid(), '" + table + "_n', 'select code from " + table + " where code <> ''@name'' and qty < @max')");
            // %27 is the quote in O'Neil. qty < 2 leaves C1.
            Assert.Equal("[{\"code\":\"C1\"}]", SiteFixture.Get(_client, "DataTableJSONList.aspx?action=getChartData&max=2&name=O%27Neil&chartcode=" + table + "_n"));
        }

        [Fact]
        public void ListsEntitiesAndServesCachedPages()
        {
            var function = System.Guid.NewGuid();
            // The condition limits the rows to names that start with this test's GUID.
            var url = "JSONList.aspx?entity=t_sys_function&condition=" + System.Uri.EscapeDataString("name like '" + function + "%'");
            SiteFixture.Exec(_client, "insert into t_sys_function (function_id, name) values (newid(), '" + function + "annulled')");
            Assert.Equal("[{\"total\":1}]", SiteFixture.Get(_client, url + "&onlyTotal=true"));
            Assert.Equal(function + "annulled", SiteFixture.Rows(SiteFixture.Get(_client, url + "&type=1"))[0]["name"]);
            // setcache=true stores the result. The answer is not read.
            SiteFixture.Get(_client, url + "&setcache=true&pagesize=10");
            SiteFixture.Exec(_client, "insert into t_sys_function (function_id, name) values (newid(), '" + function + "b')");
            // The second insert is not counted: the cached result is served.
            Assert.Equal(1, SiteFixture.Object(SiteFixture.Get(_client, url + "&pageindex=1&pagesize=10"))["total"]);
            // IsRefreshCache=true rebuilds the cache, so both rows show afterwards.
            SiteFixture.Get(_client, url + "&setcache=true&IsRefreshCache=true&pagesize=10");
            var page = SiteFixture.Object(SiteFixture.Get(_client, url + "&pageindex=1&pagesize=10"));
            Assert.Equal(2, page["total"]);
            Assert.Equal(2, ((ArrayList)page["rows"]).Count);
        }
    }
}
