<%@ Page Language="C#" Inherits="DocSharer.Web.Pages._Desk_SearchShow" %>
<%= PageTitle %>
<%= PagePanel %>
<%= PageString %>
<%= PageBuffer %>
<%= PageHistory %>
