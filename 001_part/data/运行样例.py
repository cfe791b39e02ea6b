# SQL 窗口的“执行查询”：python 运行样例.py <文件.sql> <题目步数>，在 SQLite 练习库上运行并输出结果。
import importlib.util
import os
import sys

spec = importlib.util.spec_from_file_location("scorer", os.path.join(os.path.dirname(os.path.abspath(__file__)), "判卷.py"))
scorer = importlib.util.module_from_spec(spec)
spec.loader.exec_module(scorer)
sys.stdout.reconfigure(encoding="utf-8")
try:
    result = scorer.sqlite_rows(scorer.read_text(sys.argv[1]))
except Exception as error:
    print("错误：%s" % error)
else:
    if result is None:
        print("执行成功，没有返回结果。")
    else:
        columns, rows = result
        print("\t".join(columns))
        for row in rows:
            print("\t".join("NULL" if v is None else str(v) for v in row))
        print("（共 %d 行）" % len(rows))
