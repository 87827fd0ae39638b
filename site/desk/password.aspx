<%@ Page Language="C#" ContentType="text/html; charset=gb2312" Inherits="DocSharer.Web.Pages._Desk_Password" %>
<form method="post">
<input type="text" name="Title">
<input type="password" name="Password">
<input type="submit">
</form>
