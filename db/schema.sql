-- ALVENEX database schema (MariaDB 10.11, lower_case_table_names=1, utf8mb4).

CREATE TABLE tbl_user (
  Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  logname VARCHAR(50) NOT NULL UNIQUE,
  name VARCHAR(50)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_notice (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  notice_no VARCHAR(50),
  notice_name VARCHAR(200),
  notice_content TEXT,
  send_man VARCHAR(50),
  send_time DATETIME,
  active_day INT,
  file_name VARCHAR(200)
) DEFAULT CHARSET=utf8mb4;
