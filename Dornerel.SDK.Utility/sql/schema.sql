-- Schema of the databases Dornerel.SDK.Utility names, in MariaDB's dialect (the SQL Server
-- stand-in in stubs/SqlServer hands statements to MariaDB). Load with: mariadb < schema.sql

CREATE DATABASE IF NOT EXISTS APPUSERS CHARACTER SET utf8mb4;
USE APPUSERS;

-- WebAuthority.getFucntionGroup: the rule of a function for a group
CREATE TABLE IF NOT EXISTS AppRule (
    FunctionID VARCHAR(50) NOT NULL,
    GroupID VARCHAR(50) NOT NULL,
    `Rule` VARCHAR(50),
    PRIMARY KEY (FunctionID, GroupID)
);

-- WebAuthority.checkAccessAuthority: Type G (group), U (user) or A (all); Excp = 'Y' denies
CREATE TABLE IF NOT EXISTS MIS_FunctionList (
    FunctionID VARCHAR(50) NOT NULL PRIMARY KEY
);
CREATE TABLE IF NOT EXISTS MIS_FunctionAuthority (
    FunctionID VARCHAR(50) NOT NULL,
    GroupID VARCHAR(50) NOT NULL,
    Type CHAR(1) NOT NULL,
    Excp CHAR(1)
);

-- DBHelper.IsTradeDay: HLDState 'N' is a trading day
CREATE TABLE IF NOT EXISTS HLD (
    HLDDate CHAR(8) NOT NULL PRIMARY KEY,
    HLDState CHAR(1) NOT NULL
);

-- sp_GetUserBhno and sp_find_all_Groups read these
CREATE TABLE IF NOT EXISTS UserBhno (
    UserId VARCHAR(50) NOT NULL PRIMARY KEY,
    Bhno VARCHAR(10) NOT NULL
);
CREATE TABLE IF NOT EXISTS GroupMember (
    Group_ID VARCHAR(50) NOT NULL,
    Member VARCHAR(50) NOT NULL,
    PRIMARY KEY (Group_ID, Member)
);

DROP PROCEDURE IF EXISTS sp_GetUserBhno;
CREATE PROCEDURE sp_GetUserBhno(IN UserId VARCHAR(50))
    SELECT u.Bhno FROM UserBhno u WHERE u.UserId = UserId;

DROP PROCEDURE IF EXISTS sp_find_all_Groups;
CREATE PROCEDURE sp_find_all_Groups(IN Member VARCHAR(50))
    SELECT g.Group_ID FROM GroupMember g WHERE g.Member = Member;

CREATE DATABASE IF NOT EXISTS BehaviourLog CHARACTER SET utf8mb4;
USE BehaviourLog;

-- DBHelper's FunctionId/UserDesc overloads log one row per call
CREATE TABLE IF NOT EXISTS UserBehaviourLog (
    LogId BIGINT AUTO_INCREMENT PRIMARY KEY,
    UserId VARCHAR(50),
    FucntionId INT,
    SqlCmd TEXT,
    BehaviourDesc TEXT,
    LogTime TIMESTAMP DEFAULT CURRENT_TIMESTAMP
);
