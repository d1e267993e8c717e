#!/usr/bin/env python3
"""Stand-ins for the servers that the adapters talk to, none of which can be had here.

- a Deluge web UI (1.3 JSON-RPC as the Deluge adapter speaks it, answers gzip-compressed),
- a uTorrent WebUI (basic authentication, token page, list and actions as the uTorrent adapter
  sends them),
- the torrent site, answering as an HTTP proxy: search pages from catalogue.json beside this file
  and the real bencoded .torrent files that its rows link to.

Written from the adapters' own code. The two clients keep their torrents in memory and only
bookkeep them: nothing is downloaded, so progress stays 0. Each server runs on the port its option
gives, on 127.0.0.1. The clients fetch .torrent URLs through the http_proxy environment setting.

    python3 servers.py --deluge 8112 --utorrent 8080 --site 8118
"""
import argparse
import base64
import gzip
import hashlib
import html
import json
import math
import os
import re
import secrets
import tempfile
import threading
import urllib.parse
import urllib.request
from datetime import datetime, timedelta
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


# ---- bencoding and torrents ----

def bencode(value):
    if isinstance(value, int):
        return b"i%de" % value
    if isinstance(value, str):
        value = value.encode("utf-8")
    if isinstance(value, bytes):
        return b"%d:%s" % (len(value), value)
    if isinstance(value, list):
        return b"l" + b"".join(bencode(v) for v in value) + b"e"
    keys = sorted((k.encode("utf-8") if isinstance(k, str) else k, v) for k, v in value.items())
    return b"d" + b"".join(bencode(k) + bencode(v) for k, v in keys) + b"e"


def bdecode(data, i=0):
    """Returns (value, end); byte strings stay bytes, dictionary keys become str."""
    c = data[i:i + 1]
    if c == b"i":
        end = data.index(b"e", i)
        return int(data[i + 1:end]), end + 1
    if c in (b"l", b"d"):
        items, i = [], i + 1
        while data[i:i + 1] != b"e":
            item, i = bdecode(data, i)
            items.append(item)
        if c == b"l":
            return items, i + 1
        return {items[k].decode("utf-8"): items[k + 1] for k in range(0, len(items), 2)}, i + 1
    colon = data.index(b":", i)
    start = colon + 1
    end = start + int(data[i:colon])
    if end > len(data):
        raise ValueError("truncated bencoding")
    return data[start:end], end


class Torrent:
    def __init__(self, info_hash, name, files):
        self.hash = info_hash
        self.name = name
        self.files = files  # [(path, size)]
        self.priorities = [1] * len(files)
        self.state = "Downloading"
        self.save_path = ""
        self.label = ""
        self.status = 0

    @property
    def size(self):
        return sum(size for _, size in self.files)


def from_metainfo(data):
    meta, _ = bdecode(data)
    info = meta["info"]
    name = info["name"].decode("utf-8")
    if "files" in info:
        files = [("/".join([name] + [p.decode("utf-8") for p in f["path"]]), f["length"]) for f in info["files"]]
    else:
        files = [(name, info["length"])]
    return Torrent(hashlib.sha1(bencode(info)).hexdigest(), name, files)


def from_magnet(uri):
    query = urllib.parse.parse_qs(urllib.parse.urlsplit(uri).query)
    topic = next(t for t in query["xt"] if t.lower().startswith("urn:btih:"))[9:]
    info_hash = base64.b32decode(topic.upper()).hex() if len(topic) == 32 else topic.lower()
    if not re.fullmatch("[0-9a-f]{40}", info_hash):
        raise ValueError("not an info hash: " + topic)
    return Torrent(info_hash, query.get("dn", [info_hash])[0], [])


def from_url(url):
    if url.startswith("magnet:"):
        return from_magnet(url)
    with urllib.request.urlopen(url, timeout=10) as answer:  # follows http_proxy
        return from_metainfo(answer.read())


def multipart_file(content_type, body):
    """The first uploaded file's bytes in a multipart/form-data body."""
    boundary = re.search("boundary=([^;]+)", content_type).group(1).strip('"').encode()
    for part in body.split(b"--" + boundary):
        part = part[2:] if part.startswith(b"\r\n") else part
        head, sep, data = part.partition(b"\r\n\r\n")
        if sep and b"filename=" in head:
            return data[:-2] if data.endswith(b"\r\n") else data
    raise ValueError("no file in the upload")


class Handler(BaseHTTPRequestHandler):
    def body(self):
        return self.rfile.read(int(self.headers.get("Content-Length", 0)))

    def answer(self, status, data, content_type="text/plain", headers=()):
        if isinstance(data, str):
            data = data.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        for name, value in headers:
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(data)


class Client:
    """A client's torrents, keyed by info hash."""

    def __init__(self):
        self.torrents = {}
        self.lock = threading.Lock()

    def add(self, torrent):
        with self.lock:
            if torrent.hash in self.torrents:
                raise ValueError("Torrent already in session (%s)." % torrent.hash)
            self.torrents[torrent.hash] = torrent
        return torrent

    def get(self, info_hash):
        torrent = self.torrents.get(info_hash.lower())
        if torrent is None:
            raise KeyError("Invalid torrent: " + info_hash)
        return torrent


# ---- Deluge web UI ----

class Deluge(Handler):
    def status(self, t, keys):
        fields = {
            "name": t.name, "state": t.state, "save_path": t.save_path, "label": t.label,
            "download_payload_rate": 0, "upload_payload_rate": 0, "num_seeds": 0, "num_peers": 0,
            "total_peers": 0, "eta": 0, "total_done": 0, "total_uploaded": 0, "total_size": t.size,
            "progress": 0.0, "file_progress": [0.0] * len(t.files), "file_priorities": t.priorities,
            "files": [{"index": i, "path": p, "size": s} for i, (p, s) in enumerate(t.files)]}
        return {k: fields[k] for k in keys if k in fields}

    def set_state(self, ids, state):
        for i in ids:
            self.client.get(i).state = state
        return None

    def call(self, method, params):
        c = self.client
        if method == "web.update_ui":
            return {"torrents": {h: self.status(t, params[0]) for h, t in c.torrents.items()},
                    "connected": True}
        if method == "core.get_torrent_status":
            return self.status(c.get(params[0]), params[1]) if params[0].lower() in c.torrents else {}
        if method == "core.add_torrent_url":
            return c.add(from_url(params[0])).hash
        if method == "core.add_torrent_magnet":
            return c.add(from_magnet(params[0])).hash
        if method == "web.add_torrents":
            for entry in params[0]:
                with open(entry["path"], "rb") as f:
                    c.add(from_metainfo(f.read()))
            return True
        if method == "core.remove_torrent":
            with c.lock:
                del c.torrents[c.get(params[0]).hash]
            return True
        if method == "core.pause_torrent":
            return self.set_state(params[0], "Paused")
        if method == "core.resume_torrent":
            return self.set_state(params[0], "Downloading")
        if method == "core.pause_all_torrents":
            return self.set_state(list(c.torrents), "Paused")
        if method == "core.resume_all_torrents":
            return self.set_state(list(c.torrents), "Downloading")
        if method == "core.set_torrent_file_priorities":
            t = c.get(params[0])
            if len(params[1]) != len(t.files):
                raise ValueError("one priority per file is needed")
            t.priorities = [int(p) for p in params[1]]
            return None
        if method == "core.set_config":
            self.server.config.update(params[0])
            return None
        if method == "core.move_storage":
            for i in params[0]:
                c.get(i).save_path = params[1]
            return None
        raise LookupError("Unknown method")

    def authenticated(self):
        cookie = re.search(r"_session_id=(\w+)", self.headers.get("Cookie", ""))
        return cookie is not None and cookie.group(1) in self.server.sessions

    def gzip_json(self, value, headers=()):
        self.answer(200, gzip.compress(json.dumps(value).encode()), "application/json",
                    [("Content-Encoding", "gzip")] + list(headers))

    def do_POST(self):
        self.client = self.server.client
        data = self.body()
        if self.path == "/upload":
            if not self.authenticated():
                return self.answer(403, "Not authenticated")
            fd, path = tempfile.mkstemp(suffix=".torrent", dir=self.server.uploads)
            with os.fdopen(fd, "wb") as f:
                f.write(multipart_file(self.headers["Content-Type"], data))
            return self.gzip_json({"success": True, "files": [path]})
        if self.path != "/json":
            return self.answer(404, "Not found")
        request = json.loads(data)
        method, params, headers = request.get("method"), request.get("params", []), []
        result, error = None, None
        if method == "auth.login":
            result = params[0] == self.server.password
            if result:
                session = secrets.token_hex(16)
                self.server.sessions.add(session)
                headers.append(("Set-Cookie", "_session_id=%s; Path=/" % session))
        elif not self.authenticated():
            error = {"message": "Not authenticated", "code": 1}
        else:
            try:
                result = self.call(method, params)
            except LookupError as e:
                error = {"message": str(e.args[0]), "code": 2}
            except Exception as e:
                error = {"message": str(e), "code": 3}
        self.log_message("%s %s -> %s", method, json.dumps(params), json.dumps(error or result))
        self.gzip_json({"result": result, "error": error, "id": request.get("id")}, headers)


# ---- uTorrent WebUI ----

STARTED, PAUSED, QUEUED = 1, 32, 128


class UTorrent(Handler):
    def row(self, t):
        return [t.hash.upper(), t.status, t.name, t.size, 0, 0, 0, 0, 0, 0, 0, t.label,
                0, 0, 0, 0, 0, 1, t.size]

    def act(self, action, hashes, pairs, raw):
        c = self.client
        torrents = [c.get(h) for h in hashes]
        properties = list(zip([v for k, v in pairs if k == "s"], [v for k, v in pairs if k == "v"]))
        if action in ("start", "forcestart", "stop", "pause", "unpause"):
            for t in torrents:
                if action == "start":
                    t.status = STARTED | QUEUED
                elif action == "forcestart":
                    t.status = STARTED
                elif action == "stop":
                    t.status = 0
                elif action == "pause":
                    t.status |= PAUSED
                else:
                    t.status &= ~PAUSED
        elif action in ("remove", "removedata"):
            with c.lock:
                for t in torrents:
                    c.torrents.pop(t.hash, None)
        elif action == "add-url":
            c.add(from_url(dict(pairs)["s"])).status = STARTED | QUEUED
        elif action == "add-file":
            body = self.body()
            c.add(from_metainfo(multipart_file(self.headers["Content-Type"], body))).status = STARTED | QUEUED
        elif action == "setprops":
            for t in torrents:
                for name, value in properties:
                    if name == "label":
                        t.label = value
        elif action == "setsetting":
            self.server.config.update(properties)
        elif action == "setprio":
            p = int(dict(pairs)["p"])
            for t in torrents:
                for f in (int(v) for k, v in pairs if k == "f"):
                    t.priorities[f] = p
        elif action == "getfiles":
            t = torrents[0]
            return {"build": 1, "files": [t.hash.upper(), [[p, s, 0, t.priorities[i]] for i, (p, s) in enumerate(t.files)]]}
        else:
            raise LookupError(action)
        return {"build": 1}

    def handle_gui(self):
        self.client = self.server.client
        auth = self.headers.get("Authorization", "")
        expected = base64.b64encode(("%s:%s" % (self.server.user, self.server.password)).encode()).decode()
        if auth != "Basic " + expected:
            if self.command == "POST":
                self.body()
            return self.answer(401, "Unauthorized", headers=[("WWW-Authenticate", 'Basic realm="uTorrent"')])
        path, _, raw = self.path.partition("?")
        if path == "/gui/token.html":
            token = secrets.token_urlsafe(24)
            self.server.sessions.add(token)
            return self.answer(200, "<html><div id='token' style='display:none;'>%s</div></html>" % token, "text/html")
        if path != "/gui/":
            return self.answer(404, "Not found")
        pairs = urllib.parse.parse_qsl(raw, keep_blank_values=True)
        query = dict(pairs)
        if query.get("token") not in self.server.sessions:
            return self.answer(200, "invalid request\n")
        try:
            if "action" in query:
                result = self.act(query["action"], [v for k, v in pairs if k == "hash"], pairs, raw)
            else:
                result = {"build": 1}
            if query.get("list") == "1":
                result["torrents"] = [self.row(t) for t in self.client.torrents.values()]
        except Exception as e:
            self.log_message("%s: %r", raw, e)
            return self.answer(200, "invalid request\n")
        self.answer(200, json.dumps(result), "application/json")

    do_GET = do_POST = handle_gui


# ---- the torrent site, as an HTTP proxy ----

class Site(Handler):
    @staticmethod
    def info(entry):
        files, total = entry["files"], sum(size for _, size in entry["files"])
        piece = 1 << max(18, math.ceil(math.log2(max(total, 1) / 1500)))
        count, last = divmod(total, piece)
        pieces = hashlib.sha1(bytes(piece)).digest() * count + (hashlib.sha1(bytes(last)).digest() if last else b"")
        info = {"name": entry["title"], "piece length": piece, "pieces": pieces}
        if len(files) == 1:
            info["length"] = files[0][1]
        else:
            info["files"] = [{"length": size, "path": path.split("/")} for path, size in files]
        return info

    @staticmethod
    def slug(entry):
        return re.sub("[^A-Za-z0-9.-]+", "_", entry["title"])

    @staticmethod
    def uploaded(minutes):
        now = datetime.now()
        when = now - timedelta(minutes=minutes)
        if minutes < 60:
            return "<b>%d&nbsp;mins&nbsp;ago</b>" % minutes
        if when.date() == now.date():
            return when.strftime("Today&nbsp;%H:%M")
        if when.date() == now.date() - timedelta(days=1):
            return when.strftime("Y-day&nbsp;%H:%M")
        return when.strftime("%m-%d&nbsp;%H:%M" if when.year == now.year else "%m-%d&nbsp;%Y")

    @staticmethod
    def size(n):
        for unit, scale in (("GiB", 1 << 30), ("MiB", 1 << 20), ("KiB", 1 << 10)):
            if n >= scale:
                return "%.2f&nbsp;%s" % (n / scale, unit)
        return "%d&nbsp;B" % n

    def row(self, host, number, entry):
        title, slug = html.escape(entry["title"]), self.slug(entry)
        info_hash = hashlib.sha1(bencode(self.server.infos[number])).hexdigest().upper()
        return ('<tr>\n<td>\n<div class="detName"><a href="/torrent/%d/%s" class="detLink" title="Details for %s">%s</a></div>\n'
                '<a href="http://%s/torrent/%d/%s.torrent" title="Download this torrent">DL</a>'
                '<a href="magnet:?xt=urn:btih:%s&dn=%s" title="Download this torrent using magnet">MG</a>\n'
                '<font class="detDesc">Uploaded %s, Size %s, ULed by %s</font>\n</td>\n'
                '<td align="right">%d</td>\n<td align="right">%d</td>\n</tr>\n') % (
            number, slug, title, title, host, number, slug, info_hash,
            urllib.parse.quote_plus(entry["title"]), self.uploaded(entry["age_minutes"]),
            self.size(sum(s for _, s in entry["files"])), html.escape(entry["uploader"]),
            entry["seeds"], entry["leechers"])

    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        parts = [urllib.parse.unquote(p) for p in url.path.strip("/").split("/")]
        catalogue = self.server.catalogue
        if len(parts) >= 4 and parts[0] == "search":
            words = parts[1].lower().split()
            found = [(n, e) for n, e in enumerate(catalogue) if all(w in e["title"].lower() for w in words)]
            if parts[3] == "7":
                found.sort(key=lambda found_entry: -found_entry[1]["seeds"])
            rows = "".join(self.row(url.netloc, n, e) for n, e in found)
            page = '<html><body>\n<table id="searchResult">\n%s</table>\n</body></html>\n' % rows
            return self.answer(200, page, "text/html; charset=utf-8")
        if len(parts) == 3 and parts[0] == "torrent" and parts[2].endswith(".torrent") \
                and parts[1].isdigit() and int(parts[1]) < len(catalogue):
            metainfo = {"announce": "http://tracker.invalid/announce", "info": self.server.infos[int(parts[1])]}
            return self.answer(200, bencode(metainfo), "application/x-bittorrent")
        self.answer(404, "Not found")


def serve(handler, port, **state):
    server = ThreadingHTTPServer(("127.0.0.1", port), handler)
    server.daemon_threads = True
    for name, value in state.items():
        setattr(server, name, value)
    threading.Thread(target=server.serve_forever, daemon=True).start()
    print("%s stand-in on 127.0.0.1:%d" % (handler.__name__, server.server_address[1]), flush=True)
    return server


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    options = argparse.ArgumentParser(description=__doc__.split("\n")[0])
    options.add_argument("--deluge", type=int, help="port of the Deluge web UI")
    options.add_argument("--deluge-password", default="deluge")
    options.add_argument("--utorrent", type=int, help="port of the uTorrent WebUI")
    options.add_argument("--utorrent-user", default="admin")
    options.add_argument("--utorrent-password", default="admin")
    options.add_argument("--site", type=int, help="port of the torrent site's proxy")
    options.add_argument("--catalogue", default=os.path.join(here, "catalogue.json"))
    args = options.parse_args()
    if args.deluge:
        serve(Deluge, args.deluge, client=Client(), password=args.deluge_password, sessions=set(),
              config={}, uploads=tempfile.mkdtemp(prefix="deluge-uploads-"))
    if args.utorrent:
        serve(UTorrent, args.utorrent, client=Client(), user=args.utorrent_user,
              password=args.utorrent_password, sessions=set(), config={})
    if args.site:
        with open(args.catalogue) as f:
            catalogue = json.load(f)
        serve(Site, args.site, catalogue=catalogue, infos=[Site.info(entry) for entry in catalogue])
    try:
        threading.Event().wait()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
