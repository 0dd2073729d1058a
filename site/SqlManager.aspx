<%@ Page Language="C#" Inherits="JALDERO.Web.BackEnd.SqlManager" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title><%= Server.HtmlEncode(ObjectName) %></title></head>
<body>
    <div id="objectType"><%= Server.HtmlEncode(ObjectType) %></div>
    <div id="objectName"><%= Server.HtmlEncode(ObjectName) %></div>
    <pre id="objectScript"><%= Server.HtmlEncode(ObjectScript) %></pre>
</body>
</html>
