<%@ Page Language="C#" Inherits="JALDERO.Web.BackEnd.DefineEditForm" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title><%= EntityName %></title></head>
<body>
    <div id="form"><%= UIHtml %></div>
    <script type="text/javascript">
        var action = "<%= DataAction %>";
        <%= UIEntityJson %>
        <%= DetailsInstance %>
        <%= DetailsListData %>
        <%= Edit_self_script %>
    </script>
</body>
</html>
