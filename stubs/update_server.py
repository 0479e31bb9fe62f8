#!/usr/bin/env python3
"""Stand-in for the vendor's update and API servers, for tests and tries on this machine.

It serves one folder on 127.0.0.1:
- GET returns the folder's files: what UpdateConfig.URL_Update serves (info.json and the files it lists).
- POST to .../guestservice with {"action": "syncrelease"} answers {"hasErrors": false, "body": [root]},
  root being the folder's tree, read from disk on each call, in SyncReleaseModel's shape.
  Any other action answers hasErrors = true.

Usage: python3 stubs/update_server.py FOLDER [PORT]
With no port (or 0) a free one is taken; the first line printed is the port.
"""
import functools
import http.server
import json
import os
import sys
import urllib.parse


def release_tree(folder, parts, base_url):
    node = {"folder_name": os.path.basename(folder), "files": [], "folders": []}
    for name in sorted(os.listdir(folder)):
        full = os.path.join(folder, name)
        if os.path.isdir(full):
            node["folders"].append(release_tree(full, parts + [name], base_url))
        else:
            # The full download URL, URL-encoded: the updater decodes it.
            node["files"].append({"path": base_url + "/".join(urllib.parse.quote(p) for p in parts + [name])})
    return node


class Handler(http.server.SimpleHTTPRequestHandler):
    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        request = json.loads(self.rfile.read(length) or b"{}")
        if self.path.rstrip("/").endswith("/guestservice") and request.get("action") == "syncrelease":
            base_url = "http://127.0.0.1:%d/" % self.server.server_address[1]
            reply = {"hasErrors": False, "body": [release_tree(self.directory, [], base_url)]}
        else:
            reply = {"hasErrors": True, "body": None}
        data = json.dumps(reply).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, format, *args):
        pass


def main():
    folder = os.path.abspath(sys.argv[1])
    port = int(sys.argv[2]) if len(sys.argv) > 2 else 0
    server = http.server.ThreadingHTTPServer(("127.0.0.1", port), functools.partial(Handler, directory=folder))
    print(server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
