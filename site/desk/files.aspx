<%@ Page Language="C#" Inherits="DocSharer.Web.Pages._Desk_Files" %>
<%= Current %>
<%= Drivers %>
<%= FileList %>
<%= UserList %>
