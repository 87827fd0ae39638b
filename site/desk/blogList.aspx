<%@ Page Language="C#" ContentType="text/html; charset=gb2312" Inherits="DocSharer.Web.Pages._Desk_BlogList" %>
<script language="javascript" src="/common/basic.js"></script>
<%= PageTitle %>
<%= PageEcho %>
<%= PageBuffer %>
<%= PageList %>
