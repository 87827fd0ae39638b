<%@ Page Language="C#" Inherits="DocSharer.Web.Pages._Desk_Ajax_Users" %>
