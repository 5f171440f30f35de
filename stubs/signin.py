#!/usr/bin/env python3
"""Stand-in for the Microsoft sign-in service: runs a command behind a loopback HTTPS proxy posing as its
host, which grants every sign-in with the username (an app's client_id) as token."""
import base64, http.server, json, os, ssl, subprocess, sys, tempfile, threading, urllib.parse

HOST = "login.microsoftonline.com"


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_CONNECT(self):
        self.send_response(200)
        self.end_headers()
        self.connection = context.wrap_socket(self.connection, server_side=True)
        self.rfile, self.wfile = self.connection.makefile("rb"), self.connection.makefile("wb")

    def do_GET(self):
        self.answer({"account_type": "Managed"})

    def do_POST(self):
        form = urllib.parse.parse_qs(self.rfile.read(int(self.headers["Content-Length"])).decode())
        name = form.get("username", form.get("client_id"))[0]
        # MSAL takes a user's token only with client_info.
        info = base64.urlsafe_b64encode(json.dumps({"uid": name, "utid": "tenant"}).encode()).decode()
        self.answer({"token_type": "Bearer", "access_token": name, "expires_in": 3600, "client_info": info})

    def answer(self, body):
        data = json.dumps(body).encode()
        self.send_response(200)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, *args):
        pass


with tempfile.TemporaryDirectory() as folder:
    cert, key = folder + "/cert.pem", folder + "/key.pem"
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-subj", "/CN=" + HOST,
                    "-addext", "subjectAltName=DNS:" + HOST, "-keyout", key, "-out", cert], check=True, capture_output=True)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    server = http.server.ThreadingHTTPServer(("127.0.0.1", 0), Handler)
    threading.Thread(target=server.serve_forever, daemon=True).start()
    proxy = "http://127.0.0.1:%d" % server.server_port
    code = subprocess.run(sys.argv[1:], env=dict(os.environ, HTTPS_PROXY=proxy, SSL_CERT_FILE=cert)).returncode
sys.exit(code)
