#!/usr/bin/env python3
"""Stand-in for the game's story link server, the web service behind the title menu's "more stories" button.
It answers the query that PribeNexServices.GetLink sends (path /query.php, query=storelink&platform=...&source=...
&store=...&version=...) with the lines the game reads: show= (show or hide), link= (the page the button opens),
horiz= and vert= (the button's text on a landscape and a portrait screen), taken from its arguments.
Any other request gets 404. It listens where the game sends its web requests: WEB_REQUEST_HOST
(default http://127.0.0.1:8080).

    python3 stubs/LinkServer/link_server.py [--link URL] [--horiz TEXT] [--vert TEXT] [--hide]
"""
import argparse
import os
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit

parser = argparse.ArgumentParser(description="Stand-in for the story link server at WEB_REQUEST_HOST.")
parser.add_argument("--link", default="https://stories.example/more", help="the page the button opens")
parser.add_argument("--horiz", default="MORE STORIES", help="the button's text on a landscape screen")
parser.add_argument("--vert", default="MORE", help="the button's text on a portrait screen")
parser.add_argument("--hide", action="store_true", help="answer show=hide: the button stays hidden")
args = parser.parse_args()


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        if url.path != "/query.php" or parse_qs(url.query).get("query") != ["storelink"]:
            self.send_error(404)
            return
        show = "hide" if args.hide else "show"
        body = f"show={show}\nlink={args.link}\nhoriz={args.horiz}\nvert={args.vert}\n".encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


host = urlsplit(os.environ.get("WEB_REQUEST_HOST") or "http://127.0.0.1:8080")
HTTPServer((host.hostname, host.port or 80), Handler).serve_forever()
