<%@ Page Language="C#" ContentType="text/html; charset=gb2312" Inherits="DocSharer.Web.Pages._Desk_SearchHistory" %>
<script language="javascript" src="/common/basic.js"></script>
<script language="javascript" src="/common/search.js"></script>
<%= PagePanel %>
<%= PageBuffer %>
<%= PageHistory %>
