# 练习库助手：python mysql_exam.py <试题文件夹>
# 在试题文件夹的 .mysql/ 下启动 MySQL，建立 practice 库（练习库.sql）和用户 candidate，
# 输出一行 {"port":N,"password":"…"}；标准输入关闭后正常关闭数据库并退出。
import getpass
import json
import os
import secrets
import shutil
import socket
import subprocess
import sys
import time

import pymysql

root = os.path.dirname(os.path.abspath(__file__))
state = os.path.join(os.path.abspath(sys.argv[1]), ".mysql")
data, user = os.path.join(state, "data"), getpass.getuser()
sock = os.path.join(data, "mysqld.sock")
server = None


def keep(name, value):
    with open(os.path.join(state, name), "w", encoding="utf-8") as f:
        f.write(value)


def connect():
    return pymysql.connect(unix_socket=sock, user=user, charset="utf8mb4", autocommit=True,
                           client_flag=pymysql.constants.CLIENT.MULTI_STATEMENTS)


def start():
    global server
    bin_dir = os.path.join(root, "mysql5.7.43", "bin")
    fresh = not os.path.exists(os.path.join(state, "ready"))
    if fresh:
        shutil.rmtree(state, ignore_errors=True)
        os.makedirs(data)
        # 初始化程序先在 mysqld 所在文件夹里找，再在 PATH 里找。
        install = next(filter(None, (shutil.which(name, path=bin_dir + os.pathsep + os.environ.get("PATH", ""))
                                     for name in ("mysql_install_db", "mariadb-install-db"))), None)
        if install is None:
            raise OSError("找不到 MySQL 初始化程序。")
        subprocess.run([install, "--no-defaults", "--datadir=" + data, "--user=" + user, "--skip-test-db"],
                       stdin=subprocess.DEVNULL, stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL, check=True, timeout=50)
    with socket.socket() as probe:
        probe.bind(("127.0.0.1", 0))
        port = probe.getsockname()[1]
    log = open(os.path.join(state, "server.log"), "ab")
    server = subprocess.Popen([os.path.join(bin_dir, "mysqld.exe"), "--no-defaults", "--datadir=" + data, "--socket=" + sock,
                               "--port=%d" % port, "--bind-address=127.0.0.1", "--skip-name-resolve", "--user=" + user],
                              stdin=subprocess.DEVNULL, stdout=subprocess.DEVNULL, stderr=log)
    deadline = time.monotonic() + 60
    while True:
        try:
            db = connect()
            break
        except pymysql.MySQLError:
            if server.poll() is not None or time.monotonic() > deadline:
                raise OSError("MySQL 启动失败，详见 " + os.path.join(state, "server.log"))
            time.sleep(0.3)
    with db, db.cursor() as cur:
        if fresh:
            password = secrets.token_urlsafe(12)
            cur.execute("CREATE DATABASE practice DEFAULT CHARACTER SET utf8mb4")
            cur.execute("USE practice")
            with open(os.path.join(root, "练习库.sql"), encoding="utf-8-sig") as f:
                cur.execute(f.read())
            while cur.nextset():
                pass
            cur.execute("CREATE USER 'candidate'@'127.0.0.1' IDENTIFIED BY %s", (password,))
            cur.execute("GRANT ALL PRIVILEGES ON practice.* TO 'candidate'@'127.0.0.1'")
            keep("password", password)
            keep("ready", "")
        else:
            with open(os.path.join(state, "password"), encoding="utf-8") as f:
                password = f.read()
    keep("port", str(port))
    return port, password


try:
    port, password = start()
except Exception as error:
    if server is not None:
        server.kill()
    print(json.dumps({"port": 0, "error": str(error) or "MySQL 启动失败"}), flush=True)
    sys.exit(1)
print(json.dumps({"port": port, "password": password}), flush=True)
sys.stdin.buffer.read()
server.terminate()
try:
    server.wait(12)
except subprocess.TimeoutExpired:
    server.kill()
