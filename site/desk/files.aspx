<%@ Page Language="C#" ContentType="text/html; charset=gb2312" Inherits="DocSharer.Web.Pages._Desk_Files" %>
<script language="javascript" src="/common/basic.js"></script>
<span id="pathname"></span>
<%= Current %>
<%= Drivers %>
<%= FileList %>
<%= UserList %>
