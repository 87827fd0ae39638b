<%@ Application Language="C#" Inherits="DocSharer.Web.Global" %>
