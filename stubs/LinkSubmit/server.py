#!/usr/bin/env python3
"""Stand-in for the search engine's link-submission service that LocalProvider.BaiduPush posts to.

The real service can't be had here. BaiduPush posts to its fixed address
(http://data.zz.baidu.com/urls?site=<domain>&token=<token>) with one URL a line in the body;
start this server and run the program with http_proxy=http://127.0.0.1:<port>, and the request
comes here as it would to a proxy. The server counts the URLs posted, checks each against the
`site` parameter (a URL must be http or https; its host must be the site's host) and takes the
good ones off a daily quota per site. It answers JSON with the counts:
  {"success": <accepted>, "remain": <quota left today>, "not_same_host": <n>, "not_valid": <n>}
and, like the real service, an error JSON with status 400/401/404 when the site or token is
missing, the body is empty, the good URLs are more than the quota left, or the path is unknown.

Usage: python3 stubs/LinkSubmit/server.py [--port 0] [--quota 3000] [--stop-on-eof]
It prints "listening on 127.0.0.1:<port>" once it is ready (port 0 picks a free port);
--stop-on-eof makes it stop when its standard input closes (a test that started it has ended).
"""
import argparse
import datetime
import json
import os
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit


def host_of(site):
    return (urlsplit(site if "://" in site else "http://" + site).hostname or "").lower()


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, data):
        body = json.dumps(data).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        # Through a proxy the request line holds the whole address, otherwise only the path.
        parts = urlsplit(self.path)
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8", "replace")
        if parts.path != "/urls":
            return self.answer(404, {"error": 404, "message": "not found"})
        query = parse_qs(parts.query)
        site = query.get("site", [""])[0]
        if not site or not host_of(site):
            return self.answer(400, {"error": 400, "message": "site init fail"})
        if not query.get("token", [""])[0]:
            return self.answer(401, {"error": 401, "message": "token is not valid"})
        urls = [line.strip() for line in body.splitlines() if line.strip()]
        if not urls:
            return self.answer(400, {"error": 400, "message": "empty content"})
        not_valid = not_same_host = good = 0
        for url in urls:
            u = urlsplit(url)
            if u.scheme not in ("http", "https") or not u.hostname:
                not_valid += 1
            elif u.hostname.lower() != host_of(site):
                not_same_host += 1
            else:
                good += 1
        key = (host_of(site), datetime.date.today())
        with self.server.lock:
            remain = self.server.quota - self.server.used.get(key, 0)
            if good > remain:
                return self.answer(400, {"error": 400, "message": "over quota"})
            self.server.used[key] = self.server.used.get(key, 0) + good
        self.answer(200, {"success": good, "remain": remain - good,
                          "not_same_host": not_same_host, "not_valid": not_valid})


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=0)
    parser.add_argument("--quota", type=int, default=3000, help="URLs accepted per site a day")
    parser.add_argument("--stop-on-eof", action="store_true", help="stop when standard input closes")
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.quota = args.quota
    server.used = {}
    server.lock = threading.Lock()
    if args.stop_on_eof:
        threading.Thread(target=lambda: (sys.stdin.read(), os._exit(0)), daemon=True).start()
    print("listening on 127.0.0.1:%d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
