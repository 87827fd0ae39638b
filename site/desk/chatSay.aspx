<%@ Page Language="C#" ContentType="text/html; charset=gb2312" Inherits="DocSharer.Web.Pages._Desk_ChatSay" %>
<%= heMac %>
<form method="post">
<textarea name="Memo"></textarea>
<input type="submit">
</form>
