#!/usr/bin/env python3
"""Stand-in for the public external-IP service that PCaPC.IpExterna asks (setting URL_DAMEIP).

Answers every GET with the caller's address as plain text. Serves on 127.0.0.1, port 8088 or the
first argument: python3 stubs/dameip.py [puerto]
"""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class DameIP(BaseHTTPRequestHandler):
    def do_GET(self):
        cuerpo = self.client_address[0].encode()
        self.send_response(200)
        self.send_header('Content-Type', 'text/plain')
        self.send_header('Content-Length', str(len(cuerpo)))
        self.end_headers()
        self.wfile.write(cuerpo)


HTTPServer(('127.0.0.1', int(sys.argv[1]) if len(sys.argv) > 1 else 8088), DameIP).serve_forever()
