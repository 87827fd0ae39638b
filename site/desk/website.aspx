<%@ Page Language="C#" ContentType="text/html; charset=gb2312" Inherits="DocSharer.Web.Pages._Desk_Website" %>
<form method="post">
<input type="text" name="Title">
<input type="text" name="Url">
<input type="submit">
</form>
