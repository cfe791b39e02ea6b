-- 练习库 practice：数据库应用（MySQL）练习使用的表结构与数据。
CREATE TABLE teams (
  team CHAR(1) NOT NULL PRIMARY KEY,
  name VARCHAR(20) NOT NULL,
  coach VARCHAR(20) NOT NULL
) DEFAULT CHARSET=utf8mb4;
INSERT INTO teams VALUES ('A', '信息一队', '王老师'), ('B', '信息二队', '刘老师');

CREATE TABLE students (
  id INT NOT NULL PRIMARY KEY,
  name VARCHAR(20) NOT NULL,
  gender CHAR(1) NOT NULL,
  team CHAR(1) NOT NULL,
  age INT NOT NULL
) DEFAULT CHARSET=utf8mb4;
INSERT INTO students VALUES (1, '张明', '男', 'A', 17), (2, '李华', '女', 'B', 18), (3, '赵强', '男', 'A', 17), (4, '陈静', '女', 'B', 18);

CREATE TABLE records (
  id INT NOT NULL PRIMARY KEY,
  team CHAR(1) NOT NULL,
  score INT NOT NULL
) DEFAULT CHARSET=utf8mb4;
INSERT INTO records VALUES (1, 'A', 80), (2, 'B', 76), (3, 'A', 91);
