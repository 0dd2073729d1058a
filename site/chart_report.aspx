<%@ Page Language="C#" Inherits="JALDERO.Web.BackEnd.chart_report" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>chart</title></head>
<body>
    <div id="queryItems"><%= InputCtrls %></div>
    <div id="chart"></div>
</body>
</html>
