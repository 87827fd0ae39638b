<%@ Page Language="C#" Inherits="DocSharer.Web.Pages._Desk_Password" %>
<form method="post">
<input type="text" name="Title">
<input type="password" name="Password">
<input type="submit">
</form>
