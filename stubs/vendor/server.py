#!/usr/bin/python3
"""Stand-in for the vendor's update server (updates.vendor.example, HTTPS 443 + FTP 21), its upload
server (upload.vendor.example, HTTPS 443) and the SMTP server the collector mails uploads to
(127.0.0.1:2525) -- branding Branding_DorsaTo_TerraServer in projects/Base/Branding.cs.
Runs all three in one process; started by setup.sh. Needs Debian's /usr/bin/python3 with
python3-pyftpdlib and python3-aiosmtpd.

Content: one folder, VENDOR_ROOT (default /tmp/vendor/www), laid out by the FTP paths. The tests
and the start scripts write it; this server only reads it. Example layout:
    mibListing.txt                    "name<TAB>dd.MM.yyyy HH:mm:ss" lines
    Mibs/<file>                       MIB files
    collectorBefehle.txt
    V3/aktuelleVersion.txt  V3/aktuelleVersionNurAusgewaehlte.txt ("version<TAB>customer" lines)
    V3/aktuelleVersionDotNetFramework.txt  V3/update.deploy
    ArgosManagerUpdates/managerBefehle.txt
    ArgosManagerUpdates/V3/{aktuelleVersion.txt,aktuelleVersionNurAusgewaehlte.txt,
                            aktuelleVersionDotNetFramework.txt,managerUpdate.deploy}

FTP  ftp://updates.vendor.example/<p>  user ArgosFtp / "<FTP_PASSWORD>"    -> VENDOR_ROOT/<p> (read only)
HTTPS GET https://updates.vendor.example/<p>, basic auth ArgosHttps / "<HTTPS_PASSWORD>":
    the path segment "ZalteTecUpdates" is dropped, everything else is kept, so
    /ZalteTecUpdates/<x>                   -> VENDOR_ROOT/<x>
    /V3/ZalteTecUpdates/<x>                -> VENDOR_ROOT/V3/<x>
    /ArgosManagerUpdates/<x>               -> VENDOR_ROOT/ArgosManagerUpdates/<x>
    (empty segments, e.g. from "//", are ignored)
HTTPS POST https://upload.vendor.example//ZalteTecUpload (multipart/form-data, no auth):
    the file part is kept as UPLOAD_DIR/<yyyyMMdd-HHmmss>_<8 hex>_<original name>
    (UPLOAD_DIR default /tmp/vendor/uploads); the body answers Definitions.HttpUploadReturnValues:
    0 Erfolg (non-empty zip), 3 DateiLeer (empty), 2 DateiNichtAkzeptiert (not a zip),
    1 Fehler (no file part, other error).
SMTP 127.0.0.1:SMTP_PORT (default 2525), plain, no AUTH: each mail is kept as
    MAIL_DIR/<yyyyMMdd-HHmmss>_<8 hex>.eml (MAIL_DIR default /tmp/vendor/mails).
Certificate: CERT_FILE / KEY_FILE (default /tmp/vendor/pki/server.crt, server.key), made by setup.sh.
"""
import base64
import http.server
import io
import logging
import os
import re
import ssl
import sys
import threading
import time
import uuid
import zipfile

from aiosmtpd.controller import Controller
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

ROOT = os.path.realpath(os.environ.get("VENDOR_ROOT", "/tmp/vendor/www"))
UPLOAD_DIR = os.environ.get("UPLOAD_DIR", "/tmp/vendor/uploads")
MAIL_DIR = os.environ.get("MAIL_DIR", "/tmp/vendor/mails")
CERT_FILE = os.environ.get("CERT_FILE", "/tmp/vendor/pki/server.crt")
KEY_FILE = os.environ.get("KEY_FILE", "/tmp/vendor/pki/server.key")
HTTPS_PORT = int(os.environ.get("HTTPS_PORT", "443"))
FTP_PORT = int(os.environ.get("FTP_PORT", "21"))
SMTP_PORT = int(os.environ.get("SMTP_PORT", "2525"))

UPDATE_HOST, UPLOAD_HOST = "updates.vendor.example", "upload.vendor.example"
HTTPS_AUTH = "Basic " + base64.b64encode(b"ArgosHttps:<HTTPS_PASSWORD>").decode()
FTP_USER, FTP_PASSWORD = "ArgosFtp", "<FTP_PASSWORD>"


def unique_name(original=""):
    stamp = time.strftime("%Y%m%d-%H%M%S")
    safe = re.sub(r"[^A-Za-z0-9._-]", "_", os.path.basename(original.replace("\\", "/")))
    return stamp + "_" + uuid.uuid4().hex[:8] + ("_" + safe if safe else "")


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"  # keep-alive + "Expect: 100-continue" as WebClient uses them

    def answer(self, status, body, headers=()):
        self.send_response(status)
        for k, v in headers:
            self.send_header(k, v)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(body)

    def host(self):
        return (self.headers.get("Host") or "").split(":")[0].lower()

    def do_GET(self):
        if self.host() != UPDATE_HOST:
            return self.answer(404, b"unknown host\n")
        if self.headers.get("Authorization") != HTTPS_AUTH:
            return self.answer(401, b"auth required\n",
                               [("WWW-Authenticate", 'Basic realm="vendor updates"')])
        segs = [s for s in self.path.split("?")[0].split("/") if s]
        if "ZalteTecUpdates" in segs:
            segs.remove("ZalteTecUpdates")
        path = os.path.realpath(os.path.join(ROOT, *segs))
        if not (path == ROOT or path.startswith(ROOT + os.sep)) or not os.path.isfile(path):
            return self.answer(404, b"not found\n")
        with open(path, "rb") as f:
            data = f.read()
        self.answer(200, data, [("Content-Type", "application/octet-stream")])

    do_HEAD = do_GET

    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        body = self.rfile.read(length) if length else b""
        segs = [s for s in self.path.split("?")[0].split("/") if s]
        if self.host() != UPLOAD_HOST or segs != ["ZalteTecUpload"]:
            return self.answer(404, b"not found\n")
        code = 1
        try:
            code = self.store_upload(body)
        except Exception as exc:  # any other error -> Fehler
            self.log_message("upload error: %r", exc)
        self.answer(200, str(code).encode(), [("Content-Type", "text/plain")])

    def store_upload(self, body):
        m = re.search(r'boundary="?([^";]+)"?', self.headers.get("Content-Type", ""))
        if not m:
            return 1
        for part in body.split(b"--" + m.group(1).encode())[1:-1]:
            head, _, data = part.partition(b"\r\n\r\n")
            fn = re.search(rb'filename="([^"]*)"', head)
            if fn is None:
                continue
            data = data[:-2] if data.endswith(b"\r\n") else data
            os.makedirs(UPLOAD_DIR, exist_ok=True)
            name = unique_name(fn.group(1).decode("utf-8", "replace") or "upload")
            with open(os.path.join(UPLOAD_DIR, name), "wb") as f:
                f.write(data)
            self.log_message("upload kept as %s (%d bytes)", name, len(data))
            if not data:
                return 3
            return 0 if zipfile.is_zipfile(io.BytesIO(data)) else 2
        return 1


class MailKeeper:
    async def handle_DATA(self, server, session, envelope):
        os.makedirs(MAIL_DIR, exist_ok=True)
        name = os.path.join(MAIL_DIR, unique_name() + ".eml")
        with open(name + ".part", "wb") as f:
            f.write(envelope.original_content or envelope.content)
        os.replace(name + ".part", name)  # readers never see half a mail
        logging.info("smtp: mail from %s to %s kept as %s", envelope.mail_from, envelope.rcpt_tos, name)
        return "250 OK"


def main():
    logging.basicConfig(level=logging.INFO, format="%(asctime)s %(name)s %(message)s")
    logging.getLogger("mail.log").setLevel(logging.WARNING)
    for d in (ROOT, UPLOAD_DIR, MAIL_DIR):
        os.makedirs(d, exist_ok=True)

    smtp = Controller(MailKeeper(), hostname="127.0.0.1", port=SMTP_PORT)
    smtp.start()

    authorizer = DummyAuthorizer()
    authorizer.add_user(FTP_USER, FTP_PASSWORD, ROOT, perm="elr")
    FTPHandler.authorizer = authorizer
    ftp = FTPServer(("0.0.0.0", FTP_PORT), FTPHandler)
    threading.Thread(target=ftp.serve_forever, daemon=True).start()

    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(CERT_FILE, KEY_FILE)

    class TlsServer(http.server.ThreadingHTTPServer):
        def finish_request(self, request, client_address):  # TLS handshake in the worker thread
            request.settimeout(30)
            tls = ctx.wrap_socket(request, server_side=True)
            try:
                super().finish_request(tls, client_address)
            finally:
                self.shutdown_request(tls)

        def handle_error(self, request, client_address):  # e.g. port probes: one line, no trace
            logging.warning("https %s: %r", client_address, sys.exc_info()[1])

    httpd = TlsServer(("0.0.0.0", HTTPS_PORT), Handler)
    print("vendor stand-in: https :%d, ftp :%d, smtp 127.0.0.1:%d, root %s"
          % (HTTPS_PORT, FTP_PORT, SMTP_PORT, ROOT), flush=True)
    httpd.serve_forever()


if __name__ == "__main__":
    sys.exit(main())
