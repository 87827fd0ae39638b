<%@ Page Language="C#" ContentType="text/html; charset=gb2312" Inherits="DocSharer.Web.Pages._Desk_PeopleList" %>
<script language="javascript" src="/common/basic.js"></script>
<span id="help"></span>
<%= PageBuffer %>
