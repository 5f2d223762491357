#!/usr/bin/env python3
"""Stand-in for the program's update server (the address in src/Network.cs), which can't be had here.

It answers the request that Network.cs sends, GET .../release.php?kod=CODE, with {"v": "X.Y.Z", "path": "LINK"}
for the newest release of that product code in the releases file, and with {"error": ...} for an unknown code.
It listens on 127.0.0.1 only; the program reaches it unchanged through Mono's http_proxy setting:

    python3 stubs/update_server.py releases.txt 8081 &
    http_proxy=http://127.0.0.1:8081 mono src/bin/Debug/net48/ArchiveViewer.exe

The releases file holds one release a line: CODE VERSION LINK, e.g. "72_prv 1.2.0 http://example.invalid/av-1.2.0.zip".
"""
import http.server
import json
import sys
import urllib.parse


def newest_release(releases_path, code):
    best = None
    with open(releases_path, encoding='utf-8') as releases:
        for line in releases:
            fields = line.split()
            if len(fields) == 3 and fields[0] == code:
                version = tuple(int(part) for part in fields[1].split('.'))
                if best is None or version > best[0]:
                    best = (version, fields[1], fields[2])
    return best


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        query = urllib.parse.parse_qs(urllib.parse.urlsplit(self.path).query)
        release = newest_release(self.server.releases_path, query.get('kod', [''])[0])
        answer = {'v': release[1], 'path': release[2]} if release else {'error': 'unknown product code'}
        body = json.dumps(answer).encode('utf-8')
        self.send_response(200)
        self.send_header('Content-Type', 'application/json; charset=utf-8')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == '__main__':
    server = http.server.HTTPServer(('127.0.0.1', int(sys.argv[2])), Handler)
    server.releases_path = sys.argv[1]
    server.serve_forever()
