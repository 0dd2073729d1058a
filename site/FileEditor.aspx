<%@ Page Language="C#" Inherits="JALDERO.Web.BackEnd.FileEditor" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title><%= Server.HtmlEncode(FileName) %></title></head>
<body>
    <div id="fileName"><%= Server.HtmlEncode(FileName) %></div>
    <div id="filePath"><%= Server.HtmlEncode(FilePath) %></div>
    <textarea id="fileContent"><%= Server.HtmlEncode(FileContent) %></textarea>
</body>
</html>
