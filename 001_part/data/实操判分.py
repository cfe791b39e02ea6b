# 邮箱文件夹读取：python 实操判分.py <试题文件夹> <邮箱文件夹>，输出邮件列表（JSON，非 ASCII 转义）。
import email
import email.policy
import email.utils
import json
import os
import sys
import time


def read_message(path):
    with open(path, "rb") as f:
        msg = email.message_from_binary_file(f, policy=email.policy.default)
    header = lambda name: str(msg.get(name, "") or "")
    to, cc = header("To"), header("Cc")
    bcc = header("Bcc")
    if not bcc:
        # 拾取目录写出的邮件不带 Bcc 头，密送地址只在 X-Receiver 中。
        shown = {a.lower() for _, a in email.utils.getaddresses([to, cc])}
        bcc = ", ".join(a for _, a in email.utils.getaddresses([str(v) for v in msg.get_all("X-Receiver", [])]) if a.lower() not in shown)
    part = msg.get_body(("plain", "html"))
    body = part.get_content() if part is not None else ""
    try:
        day = email.utils.parsedate_to_datetime(header("Date")).astimezone().timetuple()
    except (TypeError, ValueError):
        day = time.localtime(os.path.getmtime(path))
    return {"file": os.path.basename(path), "subject": header("Subject"), "to": to, "cc": cc, "bcc": bcc,
            "body": body.lstrip("\ufeff"), "day": time.strftime("%Y/%m/%d", day),
            "attachments": [a.get_filename() or "" for a in msg.iter_attachments()]}


def read_box(folder, box):
    path = os.path.join(folder, box)
    if not os.path.isdir(path):
        return []
    files = [os.path.join(path, name) for name in os.listdir(path) if name.lower().endswith(".eml")]
    files.sort(key=os.path.getmtime, reverse=True)
    return [read_message(f) for f in files]


if __name__ == "__main__":
    print(json.dumps(read_box(sys.argv[1], sys.argv[2]), ensure_ascii=True))
