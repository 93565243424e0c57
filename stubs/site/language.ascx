<%@ Control Language="C#" CodeFile="language.ascx.cs" Inherits="LanguageControl" %>
<p>Content language: <%= Server.HtmlEncode(CurrentLanguage) %></p>
