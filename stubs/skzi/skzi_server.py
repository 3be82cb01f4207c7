#!/usr/bin/env python3
"""Stand-in for the directory management HTTP service that SyncPlugin calls at
http://{syncSkziUrl}:8080/skzi/ (register, activate, print forms, statement pages).
It keeps users in the real directory (slapd, through ldap-utils): register adds or updates the
user entry, activate issues a new checksum and sets it as the user's LDAP password, print forms
are .docx files made from the user's directory entry, statement pages are HTML forms.
Usage: skzi_server.py [--port 8080] [--ldap ldap://127.0.0.1:389] [--password secret]"""
import argparse, base64, html, io, json, re, secrets, subprocess, zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

USERS = "dc=users and computers,dc=branedex"
FORMS = {"actInput": "Акт о вводе в эксплуатацию криптосредства",
         "actOutput": "Акт о выводе из эксплуатации криптосредства",
         "statementConclusion": "Заключение о подготовке и допуске к самостоятельной работе с криптосредствами",
         "statementTraining": "Заявка на обучение работе и установку криптосредства",
         "statementCert": "Заявление на изготовление сертификата ключа проверки ЭП",
         "crpStatementTraining": "Заявка на обучение работе и установку криптосредства",
         "crpStatementCert": "Заявление на изготовление сертификата ключа проверки ЭП"}
ATTRS = {"cn": "cn", "sn": "sn", "givenName": "givenName", "company": "company", "department": "department",
         "title": "title", "email": "mail", "description": "description"}
args = None


def ldif_value(name, value):
    return "%s:: %s\n" % (name, base64.b64encode(str(value).encode()).decode())


def ldap(tool, ldif=None, *extra):
    cmd = [tool, "-x", "-H", args.ldap, "-D", "cn=admin,dc=branedex", "-w", args.password] + list(extra)
    return subprocess.run(cmd, input=(ldif or "").encode(), capture_output=True)


def read_user(uid):
    """The user's entry as {attribute: first value}, or None."""
    out = ldap("ldapsearch", None, "-LLL", "-o", "ldif-wrap=no", "-b", USERS, "(&(objectClass=crpUser)(uid=%s))" % uid).stdout.decode()
    if not out.strip():
        return None
    entry = {}
    for line in out.splitlines():
        m = re.match(r"^([\w;-]+)(::?) ?(.*)$", line)
        if m and m.group(1) not in entry:
            entry[m.group(1)] = base64.b64decode(m.group(3)).decode() if m.group(2) == "::" else m.group(3)
    return entry


def register(user):
    uid = str(user.get("uid") or "").strip()
    if not uid or re.search(r"[,=+<>#;\\\"]", uid):
        return {"success": 0}
    dn = "uid=%s,%s" % (uid, USERS)
    values = {ATTRS[k]: v for k, v in user.items() if k in ATTRS and str(v or "").strip()}
    values.setdefault("cn", uid)
    values.setdefault("sn", uid)
    if read_user(uid) is None:
        ldif = "dn: %s\nobjectClass: crpUser\nuid: %s\nsyncEnabled: TRUE\n" % (dn, uid) + "".join(ldif_value(k, v) for k, v in values.items())
        res = ldap("ldapadd", ldif)
    else:
        ldif = "dn: %s\nchangetype: modify\n" % dn + "".join("replace: %s\n%s-\n" % (k, ldif_value(k, v)) for k, v in values.items())
        res = ldap("ldapmodify", ldif)
    return {"success": 1 if res.returncode == 0 else 0}


def activate(req):
    uid, cid = str(req.get("uid") or ""), str(req.get("cid") or "")
    user = read_user(uid)
    if user is None:
        return {"error_code": -3}
    check_sum = secrets.token_hex(16)
    first = "cid" not in user
    ldif = "dn: uid=%s,%s\nchangetype: modify\nreplace: userPassword\n%s-\nreplace: cid\n%s-\n" % (
        uid, USERS, ldif_value("userPassword", check_sum), ldif_value("cid", cid or "-"))
    if ldap("ldapmodify", ldif).returncode != 0:
        return {"error_code": -4}
    return {"error_code": 1 if first else 3, "checkSum": check_sum}


def docx(paragraphs):
    body = "".join('<w:p><w:r><w:t xml:space="preserve">%s</w:t></w:r></w:p>' % html.escape(p) for p in paragraphs)
    buf = io.BytesIO()
    with zipfile.ZipFile(buf, "w", zipfile.ZIP_DEFLATED) as z:
        z.writestr("[Content_Types].xml", '<?xml version="1.0" encoding="UTF-8"?><Types xmlns="http://schemas.openxmlformats.org/package/2006/content-types"><Default Extension="rels" ContentType="application/vnd.openxmlformats-package.relationships+xml"/><Default Extension="xml" ContentType="application/xml"/><Override PartName="/word/document.xml" ContentType="application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml"/></Types>')
        z.writestr("_rels/.rels", '<?xml version="1.0" encoding="UTF-8"?><Relationships xmlns="http://schemas.openxmlformats.org/package/2006/relationships"><Relationship Id="rId1" Type="http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument" Target="word/document.xml"/></Relationships>')
        z.writestr("word/document.xml", '<?xml version="1.0" encoding="UTF-8"?><w:document xmlns:w="http://schemas.openxmlformats.org/wordprocessingml/2006/main"><w:body>%s<w:sectPr/></w:body></w:document>' % body)
    return buf.getvalue()


def user_lines(user, cid):
    return ["Пользователь: %s (%s)" % (user.get("cn", ""), user.get("uid", "")),
            "Организация: %s, подразделение: %s, должность: %s" % (user.get("company", ""), user.get("department", ""), user.get("title", "")),
            "Идентификатор компьютера: %s" % cid]


class Handler(BaseHTTPRequestHandler):
    def reply(self, code, body, ctype="application/json; charset=utf-8"):
        data = body if isinstance(body, bytes) else body.encode()
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        try:
            req = json.loads(self.rfile.read(int(self.headers.get("Content-Length") or 0)) or b"{}")
        except ValueError:
            return self.reply(400, '{"error":"bad json"}')
        path = urlparse(self.path).path
        if path == "/skzi/user.register":
            return self.reply(200, json.dumps(register(req)))
        if path == "/skzi/user.activate":
            return self.reply(200, json.dumps(activate(req)))
        if path == "/skzi/user.getprintform":
            user, form = read_user(str(req.get("uid") or "")), str(req.get("formname") or "")
            if user is None or form not in FORMS:
                return self.reply(404, '{"error":"unknown user or form"}')
            return self.reply(200, docx([FORMS[form]] + user_lines(user, req.get("cid", ""))),
                              "application/vnd.openxmlformats-officedocument.wordprocessingml.document")
        self.reply(404, '{"error":"not found"}')

    def do_GET(self):
        url = urlparse(self.path)
        q = {k: v[0] for k, v in parse_qs(url.query).items()}
        if url.path != "/skzi/skzidoc.xhtml" or q.get("doc_objectClass") not in FORMS:
            return self.reply(404, "not found", "text/plain")
        user = read_user(q.get("doc_uid", ""))
        if user is None:
            return self.reply(404, "unknown user", "text/plain")
        rows = "".join("<p>%s</p>" % html.escape(line) for line in user_lines(user, q.get("doc_cid", "")))
        self.reply(200, "<html><body><h1>%s</h1>%s<form method='post'><input name='numberDoc'/></form></body></html>"
                   % (html.escape(FORMS[q["doc_objectClass"]]), rows), "text/html; charset=utf-8")


if __name__ == "__main__":
    p = argparse.ArgumentParser()
    p.add_argument("--port", type=int, default=8080)
    p.add_argument("--ldap", default="ldap://127.0.0.1:389")
    p.add_argument("--password", default="secret")
    args = p.parse_args()
    ThreadingHTTPServer(("127.0.0.1", args.port), Handler).serve_forever()
