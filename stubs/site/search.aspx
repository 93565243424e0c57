<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="QuanoRen" %>
<%@ Import Namespace="QuanoRen.SearchModule.Interface" %>
<%-- Example page of the Search module (024): /search.aspx?Kind=Web|Image|Music|Video|VideoBaidu&q=&Page=[&Lang=]
     lists one page of results and the total count; for Music, &Play= (a row's P2084_4_24) shows GetUrl's player script. --%>
<script runat="server">
    string Kind { get { return Request["Kind"] ?? "Web"; } }

    object Search(out DataTable table)
    {
        int page;
        if (!int.TryParse(Request["Page"], out page)) page = 1;
        string q = Request["q"];
        object o = new Manager().CreateObject(Kind == "VideoBaidu" ? "Video" : Kind, 12, Request["Lang"] ?? "en", false);
        if (o is IWeb) table = ((IWeb)o).List(page, 10, q, null);
        else if (o is IImage) table = ((IImage)o).List(page, 20, q, null);
        else if (o is IMusic) table = ((IMusic)o).List(page, 20, q, null);
        else if (Kind == "VideoBaidu") table = ((IVideo)o).ListBaidu(page, 10, q, null);
        else table = ((IVideo)o).List(page, 10, q, null);
        return o;
    }

    int Count(object o)
    {
        if (o is IWeb) return ((IWeb)o).GetRecordCount(Request["q"]);
        if (o is IImage) return ((IImage)o).GetRecordCount(Request["q"]);
        if (o is IMusic) return ((IMusic)o).GetRecordCount(Request["q"]);
        return ((IVideo)o).GetRecordCount(Request["q"]);
    }
</script>
<html>
<head><meta charset="utf-8"><title>Search</title></head>
<body>
<form method="get" action="search.aspx">
  <select name="Kind"><option>Web</option><option>Image</option><option>Music</option><option>Video</option><option>VideoBaidu</option></select>
  <input name="q" value="<%= HttpUtility.HtmlAttributeEncode(Request["q"] ?? "") %>"> <input name="Page" value="1" size="3">
  <input type="submit" value="Search">
</form>
<% if (Request["Play"] != null) { %>
<pre id="player"><%= HttpUtility.HtmlEncode(((IMusic)new Manager().CreateObject("Music", 12, "en", false)).GetUrl(Request["Play"])) %></pre>
<% } else { DataTable t; object o = Search(out t); %>
<p id="count"><%= Kind %>: <%= Count(o) %> results</p>
<% if (t != null) { %>
<table border="1">
  <tr><% foreach (DataColumn c in t.Columns) { %><th><%= c.ColumnName %></th><% } %></tr>
  <% foreach (DataRow r in t.Rows) { %>
  <tr><% foreach (DataColumn c in t.Columns) { %><td><%= HttpUtility.HtmlEncode(r[c].ToString()) %><% if (c.ColumnName == "P2084_4_24") { %> <a href="search.aspx?Kind=Music&amp;Play=<%= HttpUtility.UrlEncode(r[c].ToString()) %>">play</a><% } %></td><% } %></tr>
  <% } %>
</table>
<% } } %>
</body>
</html>
