<%@ Page Language="C#" CodeFile="privilege.aspx.cs" Inherits="PrivilegePage" %>
<%@ Register TagPrefix="ex" TagName="Language" Src="language.ascx" %>
<html>
<body>
<ex:Language runat="server" />
<ul>
<% foreach (System.Data.DataRow item in ObjectTable.Rows) { %>
  <li><%= Server.HtmlEncode(item["FullName"].ToString()) %>
<% foreach (System.Data.DataRow operation in Operations(item).Rows) { %>
    [<%= Server.HtmlEncode(operation["P2131_8_96"].ToString()) %>: <%= HasPrivilege(operation) ? "granted " + GetPrivilegeID(operation) : "-" %>]
<% } %>
  </li>
<% } %>
</ul>
</body>
</html>
