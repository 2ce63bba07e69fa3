# Stand-in for Snowfield's release server, which can't be had here: serves one folder (as written by
# stubs/release.sh --pack) over HTTPS on localhost:8443, with a self-signed certificate for localhost
# that it makes once (in ~/.config/snowfield-release-server) and adds to Mono's trust store (cert-sync --user).
# Usage: python3 stubs/release-server.py DIR
import functools
import http.server
import os
import ssl
import subprocess
import sys

folder = os.path.abspath(sys.argv[1])
keep = os.path.expanduser("~/.config/snowfield-release-server")
cert, key = os.path.join(keep, "localhost.crt"), os.path.join(keep, "localhost.key")
if not os.path.exists(cert):
    os.makedirs(keep, exist_ok=True)
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "365",
                    "-subj", "/CN=localhost", "-addext", "subjectAltName=DNS:localhost",
                    "-keyout", key, "-out", cert], check=True)
    subprocess.run(["cert-sync", "--user", cert], check=True)
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(cert, key)
handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=folder)
server = http.server.ThreadingHTTPServer(("localhost", 8443), handler)
server.socket = context.wrap_socket(server.socket, server_side=True)
server.serve_forever()
