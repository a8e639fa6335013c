-- 自定义表单模块的表结构，可重复执行
CREATE TABLE IF NOT EXISTS FormInfo (
    FormId uuid PRIMARY KEY,
    Name varchar(200) NOT NULL,
    Content text,
    State int NOT NULL DEFAULT 0,
    Remark text,
    Creater varchar(50),
    CreatTime timestamp NOT NULL
);

CREATE TABLE IF NOT EXISTS UseInfo (
    UseId uuid PRIMARY KEY,
    DirectShareId uuid NOT NULL,
    Priority int NOT NULL DEFAULT 0,
    TargetName varchar(100) NOT NULL,
    EditFormId uuid NOT NULL,
    ViewFormId uuid NOT NULL,
    Remark text,
    CreatId varchar(50),
    CreatTime timestamp NOT NULL
);

CREATE TABLE IF NOT EXISTS Company (
    ID varchar(200) PRIMARY KEY,
    Name varchar(200) NOT NULL,
    State int NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS People (
    Username varchar(50) PRIMARY KEY,
    Name varchar(100) NOT NULL,
    Company varchar(200) NOT NULL
);

CREATE TABLE IF NOT EXISTS DirectSharePeople (
    DirectShareId uuid NOT NULL,
    CompanyId varchar(200) NOT NULL,
    Username varchar(50) NOT NULL,
    PRIMARY KEY (DirectShareId, CompanyId, Username)
);
