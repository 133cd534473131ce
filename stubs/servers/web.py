# Stand-in for the Ellelia web service (the *_api settings, CheckNewVersion and the
# www.workouts.example/webservices pages): answers the XML that DataSet.ReadXml turns into the
# tables the programs read, from the files in data/ (read on each request), and appends what
# the programs send to run/recorded/<name>.log.
import csv, os, sys, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qsl
from xml.sax.saxutils import escape, quoteattr

HERE = os.path.dirname(os.path.abspath(__file__))
DATA = os.path.join(HERE, "data")
RECORDED = os.path.join(HERE, "..", "run", "recorded")


def rows(name):
    with open(os.path.join(DATA, name), encoding="utf-8", newline="") as f:
        return list(csv.DictReader(f))


def conf(name):
    with open(os.path.join(DATA, name), encoding="utf-8") as f:
        return dict(l.strip().split("=", 1) for l in f if "=" in l)


def record(name, q):
    os.makedirs(RECORDED, exist_ok=True)
    with open(os.path.join(RECORDED, name + ".log"), "a", encoding="utf-8") as f:
        f.write("\t".join([time.strftime("%Y-%m-%dT%H:%M:%S")] + ["%s=%s" % kv for kv in q.items()]) + "\n")


def done_queue_ids():
    # A workout stops being pending once status 3 was reported for its queue id.
    try:
        with open(os.path.join(RECORDED, "UpdateMP3GenerationStatus.log"), encoding="utf-8") as f:
            lines = [dict(p.split("=", 1) for p in l.rstrip("\n").split("\t")[1:]) for l in f]
    except FileNotFoundError:
        return set()
    return {l.get("queue_id") for l in lines if l.get("status") == "3"}


def user(q):
    for u in rows("users.csv"):
        if u["username"] == q.get("username") and u["password"] == q.get("password"):
            return u


def el(tag, text="", **attrs):
    a = "".join(" %s=%s" % (k, quoteattr(v)) for k, v in attrs.items())
    return "<%s%s>%s</%s>" % (tag, a, text, tag)


def texts(fr, en):
    # french/english rows: Id 2 and 1, as LoadWorkoutInfo selects the album text.
    return el("title", el("french", escape(fr), Id="2") + el("english", escape(en), Id="1"))


def genres(u):
    return "".join(el("genre", escape(g), id=str(i)) for i, g in enumerate(u["genres"].split(";"), 1) if g)


def workout_xml(w, users):
    parts = {"song": "", "voc": ""}
    for e in rows("elements.csv"):
        if e["queue_id"] == w["queue_id"]:
            kids = ("startPos", "duration", "effectIn", "effectout", "bpmMin", "bpmMax", "origineforce") \
                if e["kind"] == "song" else ("startPos", "vocid")
            parts[e["kind"]] += el("element", "".join(el(k, value=e[k]) for k in kids), place=e["place"])
    u = next((u for u in users if u["username"] == w["username"]), {"genres": ""})
    # Training_program's title comes first so that its title_Id equals its training_program_Id (0).
    return el("root", "".join([
        el("queue_id", w["queue_id"]), el("vocal_type", w["vocal_type"]), el("order", w["order"]),
        el("musicstyle", escape(w["musicstyle"])),
        el("workout", id=w["workout_id"]), el("nextworkout", id=w["nextworkout_id"]),
        el("Training_program", texts(w["program_french"], w["program_english"]), id=w["training_program_id"]),
        el("Detail", texts(w["title_french"], w["title_english"]), time=w["time"]),
        el("song_elements", parts["song"]), el("voc_elements", parts["voc"]), genres(u)]))


def pending(match):
    done = done_queue_ids()
    return [w for w in rows("queue.csv") if match(w) and w["queue_id"] not in done]


NO_WORKOUT = el("root", el("queue_id", "0"))
OK = el("root", el("result", "1"))


def answer(name, q):
    if name == "GetUserDetails":
        u = user(q)
        return el("root", "".join(el(k, escape(u[k])) for k in ("username", "password", "language", "user_type"))) + genres(u) if u else ""
    if name == "UpdateLoginStatus":
        record(name, q)
        return OK
    if name == "GetMailDetails":
        m = conf("mail.conf")
        return el("mail", "".join(el(k, escape(m[k])) for k in ("host", "username", "password", "port", "from")))
    if name in ("GetWorkoutInQueue", "GetAllWorkoutInQueue", "GetWorkoutByQueueId"):
        users = rows("users.csv")
        if name == "GetWorkoutInQueue":
            u = user(q)
            if not u:
                return ""
            ws = pending(lambda w: w["username"] == u["username"])[:1]
        elif name == "GetAllWorkoutInQueue":
            ws = pending(lambda w: w["username"] == q.get("username"))
        else:
            ws = pending(lambda w: w["queue_id"] == q.get("queueID"))
        return "".join(workout_xml(w, users) for w in ws) or NO_WORKOUT
    if name == "GetVocalInfo":
        return "".join(el("voc", el("id", v["id"]) + el("vocal_type", v["vocal_type"])) for v in rows("vocals.csv"))
    if name == "GetSpecificSongInfo":
        return "".join(el("song", el("id", s["id"]) + el("file", escape(s["file"]))) for s in rows("songs.csv"))
    if name in ("UpdateMP3GenerationStatus", "UpdateTagDetectedGenre", "DeleteUserTagDetectedGenre"):
        record(name, q)
        return OK
    if name == "CheckNewVersion":
        v = conf("version.conf")
        return el("root", "".join(el(k, escape(v[k])) for k in ("updateid", "version", "filepath")))
    return None


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"  # keep-alive, as the programs' web requests expect
    def do_GET(self):
        url = urlsplit(self.path)
        name = os.path.basename(url.path)
        name = name[:-4] if name.endswith(".php") else name
        if name in ("forgotPassword", "userRegistration"):
            record(name, dict(parse_qsl(url.query)))
            return self.reply(200, "text/html", "<html><body>%s page of the Ellelia web service stand-in</body></html>" % name)
        body = answer(name, dict(parse_qsl(url.query, keep_blank_values=True)))
        if body is None:
            return self.reply(404, "text/plain", "unknown: %s\n" % name)
        self.reply(200, "text/xml; charset=utf-8", '<?xml version="1.0" encoding="utf-8"?>\n<response>%s</response>\n' % body)

    def reply(self, code, ctype, text):
        data = text.encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 80), Handler).serve_forever()
