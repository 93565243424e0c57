#!/usr/bin/env python3
"""Stand-in for the search engines the Search module (024) queries: www.google.com.hk (/search,
/images), mp3.baidu.com/m with box.zhangmen.baidu.com/m, video.baidu.com/v and v.sogou.com/v.

An HTTP proxy on 127.0.0.1 (the site reaches it through web.config's defaultProxy): it forwards
nothing, but searches corpus.json for the query words and answers each engine's page in the shape
the module reads. Usage: python3 stubs/searchengine/engine.py [port]   (default 8081)"""
import html, json, os, re, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, quote, urlsplit

CORPUS = json.load(open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "corpus.json"), encoding="utf-8"))


def search(kind, query, *fields):
    """Entries of the kind holding every query word (case-insensitive) in the given fields."""
    words = query.lower().split()
    found = []
    for e in CORPUS[kind]:
        text = " ".join(str(e[f]) for f in fields).lower()
        if words and all(w in text for w in words):
            found.append(e)
    return found


def number(params, name, default=0):
    v = params.get(name, [str(default)])[0]
    if not re.fullmatch(r"-?\d+", v) or int(v) < 0:
        raise ValueError("bad %s: %s" % (name, v))
    return int(v)


def e(s):
    return html.escape(str(s), quote=True)


def google_web(p):
    q = p.get("q", [""])[0]
    start = number(p, "start")
    found = search("web", q, "title", "text", "url")
    out = ["<html><body><div id=resultStats>About %s results</div><ol>" % format(len(found), ",")]
    for d in found[start:start + 10]:
        out.append('<!--m--><li class=g><h3 class="r"><a href="%s" class=l>%s</a></h3>'
                   '<div class="s"><span class=st>%s<br></span><cite>%s - %s - </cite></div></li><!--n-->'
                   % (e(d["url"]), e(d["title"]), e(d["text"]).replace(" ", " <wbr>", 1), e(d["url"][7:]), d["size"]))
    out.append("</ol></body></html>")
    return "\n".join(out), "utf-8"


def google_images(p):
    q = p.get("q", [""])[0]
    start = number(p, "start")
    found = search("images", q, "title", "url", "page")
    out = ["<html><body><div id=resultStats>About %s results</div><table><tr>" % format(len(found), ",")]
    for i, d in enumerate(found[start:start + 20]):
        link = ("/imgres?imgurl=%s&amp;imgrefurl=%s&amp;usg=__%s=&amp;h=%d&amp;w=%d&amp;sz=%d&amp;hl=en&amp;start=%d"
                "&amp;zoom=1&amp;tbnid=%s&amp;tbnh=%d&amp;tbnw=%d&amp;prev=/images%%3Fq%%3D%s"
                % (d["url"], d["page"], d["id"][::-1], d["h"], d["w"], d["kb"], start + i + 1, d["id"], d["tbnh"], d["tbnw"], quote(q)))
        out.append('<td><a href="%s" target="_blank"><img src="/images?q=tbn:%s" width=%d height=%d></a><br>'
                   '<span dir=rtl>%s</span>\u200e<br>%d &times; %d - %dk</td>'
                   % (link, d["id"], d["tbnw"], d["tbnh"], e(d["title"]), d["w"], d["h"], d["kb"]))
    out.append("</tr></table></body></html>")
    return "\n".join(out), "utf-8"


def baidu_mp3(p):
    q = p.get("word", [""])[0]
    pn, rn = number(p, "pn"), number(p, "rn", 20) or 20
    found = search("music", q, "name", "artist", "album")
    out = ["<html><body><div id=notice>找到相关结果约%s首歌曲</div><table id=songResults>" % format(len(found), ",")]
    for i, s in enumerate(found[pn:pn + rn]):
        word = quote(s["name"].encode("gbk"))
        out.append("<!-- item %d-->\n<tr class=tr%d>\n<td class=first>%d</td>\n"
                   "<td class=second><a href=\"http://mp3.baidu.com/m?tn=baidump3&word=%s\" target=_blank>%s</a></td>\n"
                   "<td>%s</td>\n<td>%s</td>\n"
                   "<td><a href=\"http://box.zhangmen.baidu.com/m?word=%s&ct=134217728&tn=baidumt&id=%d&lm=-1\" target=_blank>试听</a></td>\n"
                   "<td><a href=\"http://mp3.baidu.com/m?tn=baidump3ge&word=%s\">歌词</a></td>\n<td>%s</td>\n<td>%s</td>\n</tr>"
                   % (pn + i + 1, i % 2, pn + i + 1, word, e(s["name"]), e(s["artist"]), e(s["album"]) or "&nbsp;",
                      word, s["id"], word, s["size"], s["time"]))
    out.append("</table></body></html>")
    return "\n".join(out), "gbk"


def baidu_player(p):
    ids = [s for s in CORPUS["music"] if str(s["id"]) == p.get("id", [""])[0]]
    if not ids or p.get("tn", [""])[0] != "baidumtold":
        return "<html><body>没有找到</body></html>", "gbk"
    s = ids[0]
    return ("<html><head><title>%s</title></head><body><div id=urlList></div>\n<script language=\"javascript\">\n"
            "function G(id){return document.getElementById(id);}\nvar songName = \"%s\";\nvar songUrl = \"%s\";\n"
            "function disUrl(){G(\"urlList\").innerHTML = '<a href=\"' + songUrl + '\">' + songName + '</a>';}\n"
            "disUrl();\n</script></body></html>" % (e(s["name"]), s["name"], s["file"])), "gbk"


def baidu_video(p):
    q = p.get("word", [""])[0]
    pn, rn = number(p, "pn"), number(p, "rn", 20) or 20
    found = search("video", q, "title", "text")
    out = ["<html><body><div class=num>找到相关视频%s个</div>" % format(len(found), ",")]
    for i, v in enumerate(found[pn:pn + rn]):
        out.append('<div class=x%s><a href="%s" target="_blank" title="%s"><img src="%s" width=120 height=90></a>'
                   '<p>%s</p></div>' % ("1" if i % 2 else "", e(v["url"]), e(v["title"]), e(v["thumb"]), e(v["text"])))
    out.append("</body></html>")
    return "\n".join(out), "gbk"


def sogou_video(p):
    q = p.get("query", [""])[0]
    page = number(p, "page", 1) or 1
    found = search("video", q, "title", "text")
    out = ["<html><body><p class=num>找到 %s 个视频</p><ul>" % format(len(found), ",")]
    for i, v in enumerate(found[(page - 1) * 10:page * 10]):
        out.append('<li id="result_%d">\n<a href="%s" title="%s" target="_blank"><img src="%s"></a>\n'
                   '<span class="time">%s</span>\n</li>' % (i + 1, e(v["url"]), e(v["title"]), e(v["thumb"]), v["time"]))
    out.append("</ul></body></html>")
    return "\n".join(out), "gbk"


# (host, path) -> (page builder, encoding of the query string)
ENGINES = {
    ("www.google.com.hk", "/search"): (google_web, "utf-8"),
    ("www.google.com.hk", "/images"): (google_images, "utf-8"),
    ("mp3.baidu.com", "/m"): (baidu_mp3, "gbk"),
    ("box.zhangmen.baidu.com", "/m"): (baidu_player, "gbk"),
    ("video.baidu.com", "/v"): (baidu_video, "gbk"),
    ("v.sogou.com", "/v"): (sogou_video, "gbk"),
}


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.0"

    def do_GET(self):
        u = urlsplit(self.path)
        host = (u.hostname or self.headers.get("Host", "").split(":")[0]).lower()
        engine = ENGINES.get((host, u.path))
        if engine is None:
            return self.answer(404, "not a stood-in engine: %s%s" % (host, u.path), "utf-8")
        build, query_encoding = engine
        try:
            body, charset = build(parse_qs(u.query, encoding=query_encoding))
        except ValueError as x:
            return self.answer(400, str(x), "utf-8")
        self.answer(200, body, charset)

    def answer(self, status, body, charset):
        data = body.encode(charset)
        self.send_response(status)
        self.send_header("Content-Type", "text/html; charset=" + charset)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, fmt, *args):
        sys.stderr.write("engine: " + (fmt % args) + "\n")


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8081
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print("search engine stand-in on 127.0.0.1:%d" % server.server_address[1], flush=True)
    server.serve_forever()
