<%@ Page Language="C#" CodeFile="member.aspx.cs" Inherits="MemberPage" %>
<html>
<body>
<p>Member: <%= Server.HtmlEncode(Manager.User["Name"]) %></p>
</body>
</html>
