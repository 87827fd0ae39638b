<%@ Page Language="C#" Inherits="DocSharer.Web.Pages._Desk_ChatSay" %>
<%= heMac %>
<form method="post">
<textarea name="Memo"></textarea>
<input type="submit">
</form>
