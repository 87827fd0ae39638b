<%@ Page Language="C#" Inherits="DocSharer.Web.Pages._Desk_Interface_Connect" %>
