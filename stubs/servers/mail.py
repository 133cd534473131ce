# Stand-in for the support mail server named by GetMailDetails: hands on to aiosmtpd with
# STARTTLS (certificate from `servers.sh setup`) and AUTH checked against data/mail.conf;
# each message is saved to run/mail/.
import os, ssl, sys, time
from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult

here = os.path.dirname(os.path.abspath(__file__))
run = os.path.join(here, "..", "run")


def conf():
    with open(os.path.join(here, "data", "mail.conf"), encoding="utf-8") as f:
        return dict(l.strip().split("=", 1) for l in f if "=" in l)


def authenticator(server, session, envelope, mechanism, auth_data):
    c = conf()
    ok = auth_data.login.decode() == c["username"] and auth_data.password.decode() == c["password"]
    return AuthResult(success=ok, handled=False)


class Saver:
    n = 0

    async def handle_DATA(self, server, session, envelope):
        Saver.n += 1
        os.makedirs(os.path.join(run, "mail"), exist_ok=True)
        name = os.path.join(run, "mail", "%s-%d.eml" % (time.strftime("%Y%m%d-%H%M%S"), Saver.n))
        with open(name, "wb") as f:
            f.write(("X-Envelope-From: %s\r\nX-Envelope-To: %s\r\n" % (envelope.mail_from, ", ".join(envelope.rcpt_tos))).encode())
            f.write(envelope.original_content)
        return "250 OK"


ctx = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
ctx.set_ciphers("DEFAULT:@SECLEVEL=0")  # Mono's TLS offers only older signature algorithms
ctx.load_cert_chain(os.path.join(run, "certs", "cert.pem"), os.path.join(run, "certs", "key.pem"))
c = conf()
Controller(Saver(), hostname="127.0.0.1", port=int(c["port"]), server_hostname=c["host"], tls_context=ctx,
           require_starttls=True, authenticator=authenticator).start()
while True:
    time.sleep(3600)
