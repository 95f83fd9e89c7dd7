-- ALVENEX database schema (MariaDB 10.11, lower_case_table_names=1, utf8mb4).

-- Users, enterprise, departments, positions, groups
CREATE TABLE tbl_user (
  Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  logname VARCHAR(50) NOT NULL UNIQUE,
  password VARCHAR(100),
  name VARCHAR(50),
  EnterID INT,
  activestate INT NOT NULL DEFAULT 0,
  ImageUrl VARCHAR(200),
  Logintype INT NOT NULL DEFAULT 0,
  state INT NOT NULL DEFAULT 0,
  plantaskselectpower INT NOT NULL DEFAULT 0,
  rights INT,
  department INT,
  functions INT NOT NULL DEFAULT 0,
  LinManPower VARCHAR(20),
  LinManPower2 VARCHAR(20),
  classid INT,
  pcip VARCHAR(50),
  pccpu VARCHAR(100)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_enterpriseu (
  Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Acount VARCHAR(50),
  local_ipcode VARCHAR(20),
  local_ldc VARCHAR(20)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_dept (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  DeptName VARCHAR(100)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_pos (
  Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  enterid INT,
  PosName VARCHAR(50),
  kfright VARCHAR(1000),
  haveoa INT NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_wxuser (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  userid VARCHAR(50),
  name VARCHAR(100),
  headimgurl VARCHAR(500)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_entergroup (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  GroupName VARCHAR(100)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_groupuser (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  GroupID INT,
  UserID VARCHAR(50)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_enterchatlist (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  enterid INT,
  type INT NOT NULL DEFAULT 0,
  userid VARCHAR(50),
  userid1 VARCHAR(100),
  content TEXT,
  fontcss VARCHAR(200),
  chattime DATETIME,
  logdate DATETIME
) DEFAULT CHARSET=utf8mb4;

-- Attendance: classes, rules, slot times, punches, results, locations
CREATE TABLE tbl_classes (
  classid INT NOT NULL AUTO_INCREMENT PRIMARY KEY
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_check (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  class_type VARCHAR(50),
  check_ip INT NOT NULL DEFAULT 0,
  check_id INT NOT NULL DEFAULT 0,
  check_type INT NOT NULL DEFAULT 0,
  check_timeget INT NOT NULL DEFAULT 0,
  check_timeback INT NOT NULL DEFAULT 0,
  check_timego INT NOT NULL DEFAULT 0,
  check_method INT NOT NULL DEFAULT 0,
  check_range INT NOT NULL DEFAULT 0,
  Check_lnglat VARCHAR(100)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_classset (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  classtype VARCHAR(50),
  classid INT,
  timetype VARCHAR(7),
  timeget VARCHAR(20),
  timeall MEDIUMTEXT
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_checktime (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  TimeOnebegin TIME,
  TimeOneEnd TIME,
  TimeTwobegin TIME,
  TimeTwoEnd TIME,
  TimeThreebegin TIME,
  TimeThreeEnd TIME,
  TimeThourbegin TIME,
  TimeThourEnd TIME,
  TimeFivebegin TIME,
  TimeFiveEnd TIME,
  TimeSixbegin TIME,
  TimeSixEnd TIME
) DEFAULT CHARSET=utf8mb4;
INSERT INTO tbl_checktime (TimeOnebegin, TimeOneEnd, TimeTwobegin, TimeTwoEnd) VALUES ('09:00:00', '12:00:00', '13:00:00', '18:00:00');

CREATE TABLE tbl_classuer (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  logname VARCHAR(50),
  UserID VARCHAR(50),
  classid INT,
  timetype VARCHAR(7),
  timeset TEXT
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_attendinfo (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  logname VARCHAR(50),
  attendtype INT,
  attendtime DATETIME,
  attendclass VARCHAR(50),
  attenddate DATETIME,
  enterid INT,
  cpuip VARCHAR(50),
  cpuid VARCHAR(100)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_attenddaystatistics (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  logname VARCHAR(50),
  time DATE,
  status VARCHAR(20)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_location (
  Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  EnterID INT,
  logname VARCHAR(50),
  Latitude VARCHAR(30),
  Longitude VARCHAR(30),
  LocationDate DATETIME,
  UploadDate DATETIME,
  SubType VARCHAR(10),
  Adress VARCHAR(500),
  LocationType VARCHAR(10),
  distance VARCHAR(30),
  annex VARCHAR(500)
) DEFAULT CHARSET=utf8mb4;

-- Customers, calls, call types, cards
CREATE TABLE tbl_vistor (
  Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  EnterID INT,
  Vistorid BIGINT,
  type VARCHAR(50),
  name VARCHAR(100),
  sex INT NOT NULL DEFAULT 0,
  ip VARCHAR(50),
  VistorCity VARCHAR(100),
  company VARCHAR(200),
  position VARCHAR(100),
  Officephone VARCHAR(50),
  Officephone1 VARCHAR(50),
  Mobilephone VARCHAR(50),
  Mobilephone1 VARCHAR(50),
  fax VARCHAR(50),
  fax1 VARCHAR(50),
  email VARCHAR(100),
  qq VARCHAR(50),
  msn VARCHAR(100),
  Postcode VARCHAR(20),
  industry VARCHAR(100),
  CapitalKind VARCHAR(50),
  PeopleQty INT NOT NULL DEFAULT 0,
  CustomerType INT,
  website VARCHAR(200),
  Address VARCHAR(500),
  ComAddress VARCHAR(500),
  explains TEXT,
  LinkManProperty INT NOT NULL DEFAULT 0,
  Userid VARCHAR(50),
  BeforeUserid VARCHAR(50),
  addtime DATETIME,
  avatar VARCHAR(200),
  callnum INT NOT NULL DEFAULT 0,
  OriginalAccount VARCHAR(100),
  FinancingRemark VARCHAR(500),
  FinalPrice DECIMAL(12,2)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_visitortype (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  enterid INT,
  sequence INT NOT NULL DEFAULT 0,
  typename VARCHAR(100)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_callrecord (
  Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  EnterID INT,
  Vistorid BIGINT,
  phone VARCHAR(50),
  khname VARCHAR(100),
  Kfname VARCHAR(50),
  calltype1 VARCHAR(100),
  calltype2 VARCHAR(100),
  calltype3 VARCHAR(100)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE call_status (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  no VARCHAR(50),
  Remark VARCHAR(500),
  calltype1 VARCHAR(100),
  calltype2 VARCHAR(100),
  calltype3 VARCHAR(100),
  calltype4 VARCHAR(100),
  calltype5 VARCHAR(100),
  Phone VARCHAR(50)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_callinset (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  calltypeunion INT NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4;
INSERT INTO tbl_callinset (calltypeunion) VALUES (0);

CREATE TABLE tbl_calltype (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  EnterId INT,
  calltype VARCHAR(100),
  calltypelevel INT NOT NULL DEFAULT 1,
  uppercalltypeid INT NOT NULL DEFAULT 0,
  uniontype INT NOT NULL DEFAULT 0,
  sequence INT NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_card (
  card_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_cardnew (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  card_name VARCHAR(1000)
) DEFAULT CHARSET=utf8mb4;

-- Phone regions
CREATE TABLE tbl_phonesource (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Citynum VARCHAR(10),
  Cityname VARCHAR(50),
  Region VARCHAR(50),
  Area VARCHAR(50)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_country (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Ldc VARCHAR(10),
  Countryname VARCHAR(100)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_telsource (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  num VARCHAR(10),
  city VARCHAR(50)
) DEFAULT CHARSET=utf8mb4;

-- Sign-off processes and tasks, orders
CREATE TABLE tbl_sign_proc (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Level INT NOT NULL DEFAULT 1
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_sign_proc_node (
  Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  SignId INT,
  SignLevel INT,
  UserId INT,
  UserName VARCHAR(50),
  Position VARCHAR(50),
  Sure VARCHAR(50),
  Negative VARCHAR(50)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_sign_task (
  Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  TaskName VARCHAR(200),
  TaskStatus INT NOT NULL DEFAULT 1,
  SginId INT NOT NULL DEFAULT 0,
  SignUserIds VARCHAR(500),
  SignUserNames VARCHAR(500),
  Type INT NOT NULL DEFAULT 0,
  StatusLevel INT NOT NULL DEFAULT 0,
  SignLevel INT NOT NULL DEFAULT 1,
  FormType INT NOT NULL DEFAULT 0,
  OrderType INT NOT NULL DEFAULT 0,
  CreateTime DATETIME,
  CreateUserId INT,
  CreateUserName VARCHAR(50),
  LastSignTime DATETIME,
  AlterTime DATETIME,
  SignProcNodeUserid VARCHAR(500)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_orderoutaonemoulds (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(200),
  attributeone VARCHAR(200),
  attributetwo VARCHAR(200),
  phone VARCHAR(200),
  optionone VARCHAR(200),
  optiononetxt VARCHAR(1000),
  optiontwo VARCHAR(200),
  optiontwotxt VARCHAR(1000),
  write1 VARCHAR(200),
  write2 VARCHAR(200),
  datatime1 VARCHAR(200),
  datatime2 VARCHAR(200),
  remark VARCHAR(500),
  typeid INT,
  moudlename VARCHAR(200),
  sindex INT NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_orderoutatwomoulds (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(200),
  attributeone VARCHAR(200),
  attributetwo VARCHAR(200),
  attributethree VARCHAR(200),
  phone VARCHAR(200),
  optionone VARCHAR(200),
  optiononetxt VARCHAR(1000),
  optiontwo VARCHAR(200),
  optiontwotxt VARCHAR(1000),
  write1 VARCHAR(200),
  write2 VARCHAR(200),
  datatime1 VARCHAR(200),
  datatime2 VARCHAR(200),
  remark VARCHAR(500),
  typeid INT,
  moudlename VARCHAR(200),
  sindex INT NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_orderoutafourmoulds (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(200),
  attributeone VARCHAR(200),
  attributetwo VARCHAR(200),
  attributethree VARCHAR(200),
  attributefour VARCHAR(200),
  phone VARCHAR(200),
  optionone VARCHAR(200),
  optiononetxt VARCHAR(1000),
  optiontwo VARCHAR(200),
  optiontwotxt VARCHAR(1000),
  optionthree VARCHAR(200),
  optionthreetxt VARCHAR(1000),
  optionfour VARCHAR(200),
  optionfourtxt VARCHAR(1000),
  write1 VARCHAR(200),
  write2 VARCHAR(200),
  write3 VARCHAR(200),
  write4 VARCHAR(200),
  write5 VARCHAR(200),
  write6 VARCHAR(200),
  datatime1 VARCHAR(200),
  datatime2 VARCHAR(200),
  remark VARCHAR(500),
  typeid INT,
  moudlename VARCHAR(200),
  sindex INT NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_orderoutaonemoulds_datas (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  fid INT,
  state INT NOT NULL DEFAULT 0,
  qianshentype INT NOT NULL DEFAULT 0,
  qianshen VARCHAR(100),
  jibie INT NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_orderoutatwomoulds_datas (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  fid INT,
  state INT NOT NULL DEFAULT 0,
  qianshentype INT NOT NULL DEFAULT 0,
  qianshen VARCHAR(100),
  jibie INT NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_orderoutafourmoulds_datas (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  fid INT,
  state INT NOT NULL DEFAULT 0,
  qianshentype INT NOT NULL DEFAULT 0,
  qianshen VARCHAR(100),
  jibie INT NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4;

-- Plans, notices, reports, e-mail
CREATE TABLE tbl_plan (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  EnterID INT,
  Title VARCHAR(200),
  Type INT,
  Level INT,
  State INT NOT NULL DEFAULT 1,
  StartTime DATETIME,
  EndTime DATETIME,
  ExecuteMan VARCHAR(500),
  CustomerName VARCHAR(100),
  Phone VARCHAR(50),
  MobilePhone VARCHAR(50),
  CompanyName VARCHAR(200),
  Adress VARCHAR(500),
  Description TEXT,
  NoticeType INT,
  NoticeTime DATETIME,
  SubmitName VARCHAR(50),
  SubmitTime DATETIME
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

CREATE TABLE tbl_report_main (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  AuditUserId VARCHAR(500),
  Status INT NOT NULL DEFAULT 0,
  createdate DATETIME
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE tbl_emaillist (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  LogName VARCHAR(50),
  IsRead INT NOT NULL DEFAULT 0,
  EmailType INT NOT NULL DEFAULT 0,
  Mark INT NOT NULL DEFAULT 0,
  logDate DATETIME
) DEFAULT CHARSET=utf8mb4;
