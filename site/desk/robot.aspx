<%@ Page Language="C#" ContentType="text/html; charset=gb2312" Inherits="DocSharer.Web.Pages._Desk_Robot" %>
<form method="post">
<textarea name="Url"></textarea>
<input type="text" name="Keyword">
<input type="submit">
</form>
