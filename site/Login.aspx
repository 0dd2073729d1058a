<%@ Page Language="C#" Inherits="JALDERO.Web.BackEnd.LoginPage" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>JALDERO</title></head>
<body>
    <form method="post" action="Login.aspx?action=login">
        <input name="username" type="text" />
        <input name="password" type="password" />
        <input type="submit" value="登录" />
    </form>
</body>
</html>
