<%@ Page Language="C#" ContentType="text/html; charset=gb2312" Inherits="DocSharer.Web.Pages._Desk_Ajax_Path" %>
