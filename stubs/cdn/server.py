#!/usr/bin/env python3
"""Stand-in for the Windows image CDN: an HTTPS static server on loopback that serves its signed
manifest (manifest.signed.json, signed once when it was made) and the image files and language
packs it lists. Their content is made here, deterministically from each file's path, so that the
sizes and SHA-256 in the manifest match; no real Windows image is involved.

Usage: server.py PORT CERT KEY
"""
import hashlib
import json
import os
import ssl
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))


def content(relative_path, size):
    """The bytes of one listed file: SHA-256 blocks of the path and a counter, cut to size."""
    blocks = bytearray()
    counter = 0
    while len(blocks) < size:
        blocks += hashlib.sha256(f"{relative_path}:{counter}".encode()).digest()
        counter += 1
    return bytes(blocks[:size])


def load_files():
    with open(os.path.join(HERE, "manifest.signed.json"), "rb") as f:
        signed = f.read()
    import base64
    manifest = json.loads(base64.b64decode(json.loads(signed)["manifest"]))
    files = {"/windows/manifest.signed.json": signed}
    for item in manifest["files"] + manifest["languagePacks"]:
        files["/windows/" + item["relativePath"]] = content(item["relativePath"], item["sizeBytes"])
    return files


class Handler(BaseHTTPRequestHandler):
    files = {}

    def do_GET(self):
        body = self.files.get(self.path.split("?")[0])
        if body is None:
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Type", "application/octet-stream")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    port, cert, key = int(sys.argv[1]), sys.argv[2], sys.argv[3]
    Handler.files = load_files()
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    server.serve_forever()
