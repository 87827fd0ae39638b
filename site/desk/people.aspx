<%@ Page Language="C#" ContentType="text/html; charset=gb2312" Inherits="DocSharer.Web.Pages._Desk_People" %>
<form method="post">
<input type="text" name="Group">
<input type="text" name="Name">
<textarea name="Memo"></textarea>
<input type="text" name="Birthday" value="<%= Birthday %>">
<input type="submit">
</form>
