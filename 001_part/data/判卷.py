# 判卷：python -I -B 判卷.py <会话文件夹>
# 读取会话中的 试卷.json、answers.json 和各题文件夹 第NN题，写出 scores.json（每题一组 MarkItem）。
# 客户端的其它数据在环境变量 JNGK_SCORER_DATA 指向的文件夹下。
import filecmp
import html
import importlib.util
import json
import os
import re
import shutil
import sqlite3
import stat
import subprocess
import sys
import tempfile
import time
import zipfile

here = os.path.dirname(os.path.abspath(__file__))
data = os.environ.get("JNGK_SCORER_DATA") or here
OFFICE = (".docx", ".xlsx", ".pptx")


def sibling(name):
    spec = importlib.util.spec_from_file_location(name, os.path.join(here, name + ".py"))
    module = importlib.util.module_from_spec(spec)
    spec.loader.exec_module(module)
    return module


def read_text(path):
    with open(path, "rb") as f:
        raw = f.read()
    for encoding in ("utf-8-sig", "gbk"):
        try:
            return raw.decode(encoding)
        except UnicodeDecodeError:
            pass
    return raw.decode("latin-1")


# ---- SQLite 练习库（SQL 窗口所述的 records 表）----
def practice():
    db = sqlite3.connect(":memory:")
    db.execute("CREATE TABLE records(id INTEGER PRIMARY KEY, team TEXT, score INTEGER)")
    db.executemany("INSERT INTO records VALUES (?, ?, ?)", [(1, "A", 80), (2, "B", 76), (3, "A", 91)])
    deadline = time.monotonic() + 4
    db.set_progress_handler(lambda: time.monotonic() > deadline, 10000)
    return db


def statements(text):
    buffer = ""
    for piece in text.split(";"):
        buffer += piece + ";"
        if sqlite3.complete_statement(buffer):
            if buffer.strip(" \t\r\n;"):
                yield buffer
            buffer = ""
    if buffer.strip(" \t\r\n;"):
        yield buffer


def sqlite_rows(text):
    """运行全部语句，返回最后一条查询的 (列名, 行)。"""
    db, result = practice(), None
    for statement in statements(text):
        cursor = db.execute(statement)
        if cursor.description:
            result = ([c[0] for c in cursor.description], cursor.fetchall())
    return result


def mysql_rows(folder, text):
    import pymysql
    state = os.path.join(folder, ".mysql")
    db = pymysql.connect(host="127.0.0.1", port=int(read_text(os.path.join(state, "port"))), user="candidate",
                         password=read_text(os.path.join(state, "password")), database="practice", charset="utf8mb4",
                         connect_timeout=10, read_timeout=20, client_flag=pymysql.constants.CLIENT.MULTI_STATEMENTS)
    try:
        with db.cursor() as cursor:
            cursor.execute(text)
            result = None
            while True:
                if cursor.description:
                    result = ([c[0] for c in cursor.description], cursor.fetchall())
                if not cursor.nextset():
                    return result
    finally:
        db.rollback()
        db.close()


def same_rows(run, text, want):
    try:
        expected = run(want)
    except Exception as error:
        return False, "参考答案无法运行：%s" % error
    try:
        got = run(text)
    except Exception as error:
        return False, "查询出错：%s" % error
    if got is None:
        return False, "没有查询结果"
    rows, wanted = list(got[1]), list(expected[1]) if expected else []
    if "order by" not in re.sub(r"\s+", " ", want.lower()):
        rows, wanted = sorted(map(repr, rows)), sorted(map(repr, wanted))
    return (True, "") if rows == wanted else (False, "查询结果不符")


# ---- 程序题 ----
RUNNER = r"""
import contextlib, io, json, sys
space = {"__name__": "answer"}
with contextlib.redirect_stdout(io.StringIO()):
    exec(compile(open(sys.argv[1], encoding="utf-8").read(), "answer.py", "exec"), space)
results = []
for args in json.loads(sys.argv[2]):
    try:
        with contextlib.redirect_stdout(io.StringIO()):
            results.append([True, space["solve"](*args)])
    except Exception as error:
        results.append([False, repr(error)])
print(json.dumps(results, default=repr))
"""


def close(got, want):
    if isinstance(want, (int, float)) and isinstance(got, (int, float)) and not isinstance(want, bool):
        return abs(got - want) < 1e-6
    if isinstance(want, list) and isinstance(got, list):
        return len(got) == len(want) and all(close(g, w) for g, w in zip(got, want))
    return got == want


def c_value(value):
    if isinstance(value, list):
        kind = "double" if any(isinstance(v, float) for v in value) else "char *" if value and isinstance(value[0], str) else "int"
        return "(%s[]){%s}, %d" % (kind, ", ".join(c_value(v) for v in value) or "0", len(value))
    return json.dumps(value) if isinstance(value, str) else str(int(value)) if isinstance(value, bool) else repr(value)


def run_program(code, language, calls, work):
    """返回每次调用的 (是否成功, 结果)。"""
    if language == "C":
        compiler = shutil.which("gcc") or shutil.which("cc")
        if compiler is None:
            raise OSError("未找到 C 编译器")
        cases = []
        for i, (args, want) in enumerate(calls):
            call = "solve(%s)" % ", ".join(c_value(a) for a in args)
            form = ('printf("%%s", %s)' if isinstance(want, str) else 'printf("%%.9g", (double)(%s))' if isinstance(want, float)
                    else 'printf("%%lld", (long long)(%s))') % call
            cases.append("case %d: %s; break;" % (i, form))
        source = os.path.join(work, "answer.c")
        with open(source, "w", encoding="utf-8") as f:
            f.write("#include <stdio.h>\n#include <stdlib.h>\n%s\nint main(int argc, char **argv) {\n  switch (atoi(argv[1])) { %s }\n  return 0;\n}\n" % (code, " ".join(cases)))
        program = os.path.join(work, "answer.exe")
        built = subprocess.run([compiler, "-o", program, source, "-lm"], capture_output=True, timeout=20)
        if built.returncode != 0:
            raise OSError("编译失败")
        results = []
        for i, (args, want) in enumerate(calls):
            try:
                run = subprocess.run([program, str(i)], stdin=subprocess.DEVNULL, capture_output=True, timeout=2)
                text = run.stdout.decode("utf-8", "replace")
                results.append((True, text if isinstance(want, str) else json.loads(text)) if run.returncode == 0 else (False, "程序异常退出"))
            except subprocess.TimeoutExpired:
                results.append((False, "运行超时"))
            except ValueError:
                results.append((True, None))
        return results
    source = os.path.join(work, "answer.py")
    with open(source, "w", encoding="utf-8") as f:
        f.write(code)
    run = subprocess.run([sys.executable, "-I", "-B", "-c", RUNNER, source, json.dumps([a for a, _ in calls])],
                         stdin=subprocess.DEVNULL, capture_output=True, timeout=5, cwd=work)
    if run.returncode != 0:
        raise OSError((run.stderr.decode("utf-8", "replace").strip().splitlines() or ["程序无法运行"])[-1])
    return json.loads(run.stdout.decode("utf-8").strip().splitlines()[-1])


# ---- 文件、邮件与办公文档 ----
def office_text(path):
    parts = []
    with zipfile.ZipFile(path) as document:
        for name in document.namelist():
            if name.endswith(".xml"):
                text = re.sub(r"</(?:\w+:)?(?:p|tc|c|si)>", "\n", document.read(name).decode("utf-8", "replace"))
                parts.append(html.unescape(re.sub(r"<[^>]+>", "", text)))
    return "\n".join(parts)


def json_text(value):
    if isinstance(value, dict):
        return "\n".join(json_text(v) for v in value.values())
    if isinstance(value, list):
        return "\n".join(json_text(v) for v in value)
    return "" if value is None else str(value)


def file_text(path):
    if path.lower().endswith(OFFICE):
        return office_text(path)
    if path.lower().endswith(".eml"):
        message = sibling("实操判分").read_message(path)
        return "\n".join([message["to"], message["cc"], message["bcc"], message["subject"], message["body"]] + message["attachments"])
    if path.lower().endswith(".json"):
        return json_text(json.loads(read_text(path)))
    return read_text(path)


def mail_text(folder, q):
    sent = [os.path.join(folder, box, name) for box in ("已发送", ".交卷邮件") if os.path.isdir(os.path.join(folder, box))
            for name in os.listdir(os.path.join(folder, box)) if name.lower().endswith(".eml")]
    files = ([max(sent, key=os.path.getmtime)] if sent else []) + [os.path.join(folder, name) for name, used in
            (("草稿.json", q.get("mailFolder") == "草稿箱"), ("邮箱设置.json", q.get("environment") == "qualemex-mail")) if used]
    return "\n".join(file_text(f) for f in files if os.path.isfile(f))


class Grader:
    def __init__(self, session):
        self.session = session
        with open(os.path.join(session, "试卷.json"), encoding="utf-8-sig") as f:
            self.paper = json.load(f)
        with open(os.path.join(session, "answers.json"), encoding="utf-8-sig") as f:
            self.answers = json.load(f)

    def slot(self, n, k):
        answer = self.answers[n] if n < len(self.answers) and self.answers[n] else []
        return (answer[k] if k < len(answer) else "") or ""

    def folder(self, n):
        return os.path.join(self.session, "第%02d题" % (n + 1))

    def inside(self, n, path):
        return os.path.join(self.folder(n), *re.split(r"[\\/]", path))

    def asset(self, q, n, name):
        material = q.get("importedMaterial") or ""
        for base in (os.path.join(self.session, "初始素材", str(n + 1)), os.path.join(self.session, "初始素材", material),
                     os.path.join(data, "万维调考", "素材", material), os.path.join(data, "素材")):
            path = os.path.join(base, *re.split(r"[\\/]", name))
            if os.path.isfile(path):
                return path
        return None

    def answer_text(self, q, n):
        folder = self.folder(n)
        if q.get("type") == "mail":
            return mail_text(folder, q)
        name = q.get("primaryFile") if q.get("type") in ("source", "sourceFiles", "sourceWeb") else "作答." + str(q.get("type"))
        path = self.inside(n, name) if name else None
        return file_text(path) if path and os.path.isfile(path) else self.slot(n, 0)

    def rule(self, q, n, rule):
        op, path = rule.get("op"), rule.get("path")
        target = self.inside(n, path) if path else None
        if op in ("exists", "saved"):
            found = os.path.exists(target) or bool(rule.get("alternate")) and os.path.exists(self.inside(n, rule["alternate"]))
            return found, "" if found else "未找到 %s" % path
        if op == "absent":
            return (False, "%s 仍然存在" % path) if os.path.exists(target) else (True, "")
        if op == "bookmark":
            bookmarks = os.path.join(self.folder(n), "EdgeProfile", "Default", "Bookmarks")
            found = os.path.isfile(bookmarks) and (not rule.get("value") or rule["value"] in read_text(bookmarks))
            return found, "" if found else "未找到收藏"
        if target is not None and not os.path.exists(target):
            return False, "未找到 %s" % path
        if op == "same":
            reference = self.inside(n, rule["source"]) if rule.get("source") else self.asset(q, n, rule.get("asset") or "")
            equal = reference is not None and os.path.isfile(reference) and os.path.isfile(target) and filecmp.cmp(target, reference, shallow=False)
            return equal, "" if equal else "%s 与要求的文件不一致" % path
        if op == "contains":
            found = (rule.get("value") or "") in (file_text(target) if target else self.answer_text(q, n))
            return found, "" if found else "内容不符合要求"
        if op == "readonly":
            locked = not os.stat(target).st_mode & stat.S_IWRITE
            return locked, "" if locked else "%s 不是只读" % path
        return False, "无法判定的规则：%s" % op

    def step(self, q, n, k, s):
        kind, want = q.get("type"), s.get("want")
        if kind == "choice":
            return self.slot(n, 0) == want, "答案错误"
        if kind in ("sql", "mysql"):
            name = "tj%02d.sql" % (k + 1) if kind == "sql" else ("tj11.sql", "tj12.sql")[k] if k < 2 else None
            if name is not None:
                path = os.path.join(self.folder(n), name)
                text = read_text(path) if os.path.isfile(path) else self.slot(n, k) if kind == "sql" else ""
                if not text.strip():
                    return False, "%s 未作答" % name
                if kind == "mysql" and not os.path.isfile(os.path.join(self.folder(n), ".mysql", "port")):
                    return False, "练习库未启动"
                if want is not None:
                    return same_rows(sqlite_rows if kind == "sql" else lambda t: mysql_rows(self.folder(n), t), text, want)
        elif kind == "python":
            if want is not None:
                got, result = self.program(n)[k]
                return got and close(result, json.loads(want)), "程序结果不符" if got else "程序运行出错：%s" % result
        elif kind in ("sourceFiles", "sourceWeb", "source", "files", "mail") or q.get("bookmark") is None and kind != "settings":
            rules = q.get("webRules" if kind == "sourceWeb" else "fileRules") or []
            if k < len(rules) and rules[k] is not None:
                return self.rule(q, n, rules[k])
            if want is not None:
                return want in self.answer_text(q, n), "内容不符合要求"
        elif q.get("bookmark") is not None and q.get("wz2026"):
            return self.slot(n, k) != "", "未完成"
        elif want is not None:
            return self.slot(n, k) == want, "与要求不符"
        work = self.slot(n, k if kind in ("sql", "settings") or q.get("bookmark") is not None else 0)
        return work != "", "未作答"

    def program(self, n):
        if self.programs.get(n) is None:
            steps = self.paper[n]["steps"]
            calls = [(json.loads(s.get("key") or "[]"), json.loads(s["want"]) if s.get("want") is not None else None) for s in steps]
            with tempfile.TemporaryDirectory() as work:
                try:
                    self.programs[n] = [tuple(r) for r in run_program(self.slot(n, 0), self.slot(n, 1), calls, work)]
                except subprocess.TimeoutExpired:
                    self.programs[n] = [(False, "运行超时")] * len(steps)
                except (OSError, ValueError, IndexError) as error:
                    self.programs[n] = [(False, str(error))] * len(steps)
        return self.programs[n]

    def unanswered(self, q, n):
        kind = q.get("type")
        if kind == "source":
            return not os.path.isdir(self.folder(n))
        if kind in ("sql", "settings") or q.get("bookmark") is not None:
            return not any(self.answers[n] or [])
        return self.slot(n, 0) == ""

    def grade(self):
        self.programs = {}
        marks = []
        for n, q in enumerate(self.paper):
            missing = self.unanswered(q, n)
            items = []
            for k, s in enumerate(q.get("steps") or []):
                points = int(s.get("points") or 0)
                item = {"label": s.get("label") or "", "possible": points, "earned": 0, "note": ""}
                if s.get("review") is not None and q.get("type") != "choice":
                    item.update(possible=0, note="人工核对")
                elif missing:
                    item["note"] = "未作答"
                else:
                    try:
                        passed, note = self.step(q, n, k, s)
                    except Exception as error:
                        passed, note = False, "无法判分：%s" % error
                    item.update(earned=points if passed else 0, note="" if passed else note)
                items.append(item)
            marks.append(items)
        return marks


if __name__ == "__main__":
    session = sys.argv[1]
    marks = Grader(session).grade()
    with open(os.path.join(session, "scores.json"), "w", encoding="utf-8") as f:
        json.dump(marks, f, ensure_ascii=True)
