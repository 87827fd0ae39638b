<%@ Page Language="C#" ContentType="text/html; charset=gb2312" Inherits="DocSharer.Web.Pages._Desk_PeopleShow" %>
<%= PageOk %>
<form method="post">
<input type="hidden" name="Id" value="<%= pc.Id %>">
<input type="radio" name="Group" value="1" <%= GroupInfo[0] %>>客户
<input type="radio" name="Group" value="2" <%= GroupInfo[1] %>>朋友
<input type="radio" name="Group" value="3" <%= GroupInfo[2] %>>亲属
<input type="radio" name="Group" value="4" <%= GroupInfo[3] %>>同学
<input type="text" name="Name" value="<%: pc.Name %>">
<input type="text" name="Mobile" value="<%: pc.Ext.Mobile %>">
<textarea name="Memo"><%: pc.Ext.Email + pc.Ext.QQ + pc.Ext.Phone + pc.Ext.Memo %></textarea>
<input type="text" name="Birthday" value="<%: pc.Ext.Birthday %>">
<input type="submit">
</form>
