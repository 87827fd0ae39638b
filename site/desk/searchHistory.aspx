<%@ Page Language="C#" Inherits="DocSharer.Web.Pages._Desk_SearchHistory" %>
<%= PagePanel %>
<%= PageBuffer %>
<%= PageHistory %>
