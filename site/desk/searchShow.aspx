<%@ Page Language="C#" ContentType="text/html; charset=gb2312" Inherits="DocSharer.Web.Pages._Desk_SearchShow" %>
<script language="javascript" src="/common/basic.js"></script>
<script language="javascript" src="/common/search.js"></script>
<%= PageTitle %>
<%= PagePanel %>
<%= PageString %>
<%= PageBuffer %>
<%= PageHistory %>
