#!/usr/bin/env python3
"""Stand-in for the CyneBex update site (http://updates.example/), for the updater.

It serves the files of a folder (default: site/ beside this script) for the absolute URLs that it
receives as an HTTP proxy; the updater reaches it through http_proxy=http://127.0.0.1:<port>.
A file that is not in the folder answers 404.

    python3 update_site.py <port> [folder]
"""
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote, urlparse


class UpdateSiteHandler(BaseHTTPRequestHandler):
    root = os.path.join(os.path.dirname(os.path.abspath(__file__)), "site")

    def do_GET(self):
        relative = unquote(urlparse(self.path).path).lstrip("/")
        path = os.path.realpath(os.path.join(self.root, relative))
        if not path.startswith(os.path.realpath(self.root) + os.sep) or not os.path.isfile(path):
            self.send_error(404)
            return
        with open(path, "rb") as served:
            data = served.read()
        self.send_response(200)
        self.send_header("Content-Type", "application/octet-stream")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    if len(sys.argv) > 2:
        UpdateSiteHandler.root = os.path.abspath(sys.argv[2])
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), UpdateSiteHandler).serve_forever()
