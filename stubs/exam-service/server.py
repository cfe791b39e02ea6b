#!/usr/bin/env python3
"""Stand-in for the client's three outside servers, on 127.0.0.1 (standard library only):
the exam service (login, papers, attempts, marks, practice packs) under /jngk/api/client/,
the update manifest /jngk/downloads/client-update.json, and the scorer module download
/jngk/downloads/scorer-v1.bin, which answers 404 (only the maker's key can sign a module).
Everything comes from the data folder; tokens, attempts and results live in memory.
Usage: python3 server.py [--port 8765] [--data DIR]   (--port 0 picks a free port)"""
import argparse, hashlib, io, json, os, secrets, sys, time, zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

API, MANIFEST = "/jngk/api/client/", "/jngk/downloads/client-update.json"
tokens, attempts, results = {}, {}, {}


def load(name):
    with open(os.path.join(DATA, name), encoding="utf-8") as f:
        return json.load(f)


def packs():
    """Each folder packs/<id>-<title> becomes a zip of paper.json and materials/; its SHA-256 is its revision."""
    found = []
    root = os.path.join(DATA, "packs")
    for name in sorted(os.listdir(root)):
        folder = os.path.join(root, name)
        buffer = io.BytesIO()
        with zipfile.ZipFile(buffer, "w", zipfile.ZIP_DEFLATED) as archive:
            for top, dirs, files in os.walk(folder):
                dirs.sort()
                # Folders get their own entries, as most zip tools write them.
                for sub in dirs:
                    archive.writestr(zipfile.ZipInfo(os.path.relpath(os.path.join(top, sub), folder).replace(os.sep, "/") + "/"), b"")
                for file in sorted(files):
                    path = os.path.join(top, file)
                    with open(path, "rb") as f:
                        # A fixed date keeps the bytes, and so the revision, the same while the files are.
                        archive.writestr(zipfile.ZipInfo(os.path.relpath(path, folder).replace(os.sep, "/")), f.read(), zipfile.ZIP_DEFLATED)
        data = buffer.getvalue()
        pack_id, title = name.split("-", 1)
        found.append({"id": int(pack_id), "title": title, "revision": hashlib.sha256(data).hexdigest(), "zip": data})
    return found


def grade(questions, answers, scores):
    """Choice and settings steps score step.points when the answer equals step.want; other steps keep the client's score."""
    marks = []
    for i, q in enumerate(questions):
        given = answers[i] if i < len(answers) else []
        claimed = scores[i] if i < len(scores) else []
        row = []
        for j, step in enumerate(q["steps"]):
            possible = step.get("points", 0)
            if q.get("type") in ("choice", "settings"):
                earned = possible if j < len(given) and given[j] == step.get("want") else 0
                note = "答案不正确"
            else:
                earned = min(max(int(claimed[j].get("score", 0)) if j < len(claimed) else 0, 0), possible)
                note = "未达到评分要求"
            row.append({"label": step.get("label") or q.get("title", ""), "possible": possible, "earned": earned, "note": "" if earned == possible else note})
        marks.append(row)
    return marks


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def reply(self, status, body, kind="application/json; charset=utf-8"):
        data = body if isinstance(body, bytes) else json.dumps(body, ensure_ascii=False).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        self.do_POST()

    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        try:
            body = json.loads(self.rfile.read(length) or b"{}")
        except ValueError:
            return self.reply(400, {"error": "请求格式无效。"})
        if self.path == MANIFEST:
            update = load("service.json")["update"]
            return self.reply(200, {"build": update["build"], "required": update["required"]})
        if not self.path.startswith(API):
            return self.reply(404, {"error": "没有这个地址。"})
        route = self.path[len(API):]
        service = load("service.json")
        if route == "announcements":
            return self.reply(200, {"notices": service["notices"]})
        if route == "login":
            return self.login(service, body)
        auth = self.headers.get("Authorization", "")
        account = tokens.get(auth[7:]) if auth.startswith("Bearer ") else None
        if account is None:
            return self.reply(401, {"error": "登录已失效，请重新登录。"})
        if route == "heartbeat":
            return self.reply(200, {})
        if route == "logout":
            tokens.pop(auth[7:], None)
            return self.reply(200, {})
        if route == "history":
            return self.reply(200, {"records": results.get(account, [])})
        if route == "start":
            exam = next((e for e in service["exams"] if e["id"] == body.get("exam")), None)
            if exam is None:
                return self.reply(404, {"error": "没有这场考试。"})
            with open(os.path.join(DATA, exam["file"]), encoding="utf-8") as f:
                text = f.read()
            attempt = secrets.token_hex(16)
            attempts[attempt] = {"account": account, "title": exam["title"], "questions": json.loads(text), "marks": None}
            return self.reply(200, {"id": attempt, "seconds": exam["minutes"] * 60, "json": text, "title": exam["title"]})
        if route == "submit":
            attempt = attempts.get(body.get("id"))
            if attempt is None or attempt["account"] != account:
                return self.reply(404, {"error": "没有这次考试记录。"})
            # A repeated upload of the same attempt gets the marks recorded the first time.
            if attempt["marks"] is None:
                attempt["marks"] = grade(attempt["questions"], body.get("answers") or [], body.get("marks") or [])
                results.setdefault(account, []).append({"title": attempt["title"], "submitted": int(time.time()),
                    "score": sum(m["earned"] for row in attempt["marks"] for m in row),
                    "maximum": sum(s.get("points", 0) for q in attempt["questions"] for s in q["steps"])})
            return self.reply(200, {"marks": attempt["marks"]})
        if route == "practice/catalog":
            found = packs()
            listed = [{"id": p["id"], "title": p["title"], "revision": p["revision"]} for p in found]
            revision = hashlib.sha256(json.dumps(listed, ensure_ascii=False).encode("utf-8")).hexdigest()
            return self.reply(200, {"revision": revision, "packs": None if body.get("revision") == revision else listed})
        if route.startswith("practice/packs/"):
            pack = next((p for p in packs() if "practice/packs/%d/%s" % (p["id"], p["revision"]) == route), None)
            if pack is None:
                return self.reply(404, {"error": "试卷包已更新，请刷新题库。"})
            return self.reply(200, pack["zip"], "application/zip")
        self.reply(404, {"error": "没有这个接口。"})

    def login(self, service, body):
        if service["accounts"].get(body.get("account")) != body.get("password") or not body.get("password"):
            return self.reply(403, {"error": "账号或密码错误。"})
        # A client that names no build, or an older one than the minimum, must update first.
        if not body.get("build") or body["build"] < service["minimumBuild"]:
            return self.reply(426, {"error": "客户端版本过旧，请更新。"})
        token = secrets.token_hex(24)
        tokens[token] = body["account"]
        papers = []
        for exam in service["exams"]:
            questions = load(exam["file"])
            papers.append({"id": exam["id"], "title": exam["title"], "count": len(questions),
                           "total": sum(s.get("points", 0) for q in questions for s in q["steps"]), "minutes": exam["minutes"]})
        self.reply(200, {"token": token, "papers": papers, "notices": service["notices"]})


if __name__ == "__main__":
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=8765)
    parser.add_argument("--data", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "data"))
    options = parser.parse_args()
    DATA = options.data
    server = ThreadingHTTPServer(("127.0.0.1", options.port), Handler)
    print("listening on http://127.0.0.1:%d/" % server.server_address[1], flush=True)
    server.serve_forever()
