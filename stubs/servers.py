"""Stand-ins for support's servers, which are not on these machines: the FTP server that takes
the packages, the mail form that mails support, and the SMTP server that the program falls back to.
Ports, logins and addresses come from the program's src/App.config. The FTP server, like a nearly
full disk, takes files of at most 4 MiB: a larger upload is refused once its data is in.
Run: /usr/bin/python3 servers.py FOLDER CERT KEY (uploads go to FOLDER/ftp, mail to the Maildir FOLDER/mailbox)."""
import email.message, mailbox, os, ssl, sys, threading, time, urllib.parse, xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, HTTPServer
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import DTPHandler, FTPHandler
from pyftpdlib.servers import FTPServer
from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import AuthResult

folder, cert, key = sys.argv[1:4]
config = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "src", "App.config")
settings = {a.get("key"): a.get("value") for a in ET.parse(config).getroot().iter("add")}
ftp_url = urllib.parse.urlsplit(settings["FtpUrl"])
form_url = urllib.parse.urlsplit(settings["MailPHPUrl"])
os.makedirs(os.path.join(folder, "ftp"), exist_ok=True)
maildir = mailbox.Maildir(os.path.join(folder, "mailbox"))

# FTP: one user with the configured login, serving FOLDER/ftp
class QuotaDTPHandler(DTPHandler):
    def handle_close(self):
        if self.receive and not self._closed and self.get_transmitted_bytes() > 4 << 20:
            self._resp = ("552 Exceeded storage allocation.", print)
            self.close()
            os.remove(self.file_obj.name)
        else:
            super().handle_close()


authorizer = DummyAuthorizer()
authorizer.add_user(settings["FtpLogin"], settings["FtpPassword"], os.path.join(folder, "ftp"), perm="elradfmw")
FTPHandler.authorizer = authorizer
FTPHandler.dtp_handler = QuotaDTPHandler
ftp = FTPServer((ftp_url.hostname, ftp_url.port), FTPHandler)
threading.Thread(target=ftp.serve_forever, daemon=True).start()


# Mail form: takes the POST of name, email, subj and mess and mails it to support
class MailForm(BaseHTTPRequestHandler):
    def do_POST(self):
        form = urllib.parse.parse_qs(self.rfile.read(int(self.headers["Content-Length"])).decode("utf-8"))
        if self.path != form_url.path or not all(k in form for k in ("name", "email", "subj", "mess")):
            self.send_error(400, "name, email, subj and mess are needed")
            return
        mail = email.message.EmailMessage()
        mail["From"] = "%s <%s>" % (form["name"][0], form["email"][0])
        mail["To"] = settings["SupportMail"]
        mail["Subject"] = form["subj"][0]
        mail.set_content(form["mess"][0], subtype="html", cte="8bit")
        maildir.add(mail)
        self.send_response(200)
        self.end_headers()
        self.wfile.write(b"Your message has been sent")


form = HTTPServer((form_url.hostname, form_url.port), MailForm)
threading.Thread(target=form.serve_forever, daemon=True).start()


# SMTP on port 587 with STARTTLS and login as the configured sender
def authenticate(server, session, envelope, mechanism, auth_data):
    user = settings["MailFrom"].split("@")[0].encode()
    return AuthResult(success=auth_data.login == user and auth_data.password == settings["MailPassword"].encode(),
                      auth_data=auth_data)


context = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
context.set_ciphers("ALL:@SECLEVEL=0")  # Mono's TLS client needs it
context.load_cert_chain(cert, key)
smtp = Controller(Mailbox(maildir._path), hostname=settings["SmtpServer"], port=587, tls_context=context,
                  require_starttls=True, authenticator=authenticate, auth_require_tls=True)
smtp.start()
print("serving", flush=True)
while True:
    time.sleep(3600)
