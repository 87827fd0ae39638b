<%@ Page Language="C#" Inherits="DocSharer.Web.Pages._Desk_BlogList" %>
<%= PageTitle %>
<%= PageEcho %>
<%= PageBuffer %>
<%= PageList %>
