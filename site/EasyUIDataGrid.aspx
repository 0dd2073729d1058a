<%@ Page Language="C#" Inherits="JALDERO.Web.BackEnd.EasyUIDataGrid" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title></title></head>
<body>
    <h1 id="pageTitle"><%= PageTitle %></h1>
    <div id="toolbar"><%= BtnItems %><%= ToolBarHtml %></div>
    <div id="queryItems"><%= QueryHtml %></div>
    <table id="datagrid" class="easyui-datagrid" idField="<%= EntityId %>" url="DataTableJSONList.aspx?entity=<%= EntityName %>" allowCellEdit="<%= AllowEdit.ToString().ToLower() %>">
        <thead><tr><%= DataFields %></tr></thead>
    </table>
    <script type="text/javascript">
        var entity = "<%= EntityName %>";
        var quicklyQueryFields = "<%= QuciklyQueryFields %>";
        var defineCondition = "<%= DefineCondition %>";
        var editPage = "<%= EditPage %>", editWidth = <%= EditWindowWidth %>, editHeight = <%= EditWindowHeight %>;
        <%= ColumnDataSource %>
        <%= List_self_script %>
    </script>
</body>
</html>
