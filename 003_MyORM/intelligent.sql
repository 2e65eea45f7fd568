-- Database `intelligent` that MyORM's Operate.con names: Employees (the demo in src/Program.cs)
-- and the tables 005's models map (Version, mac_record, License). Table names are case-sensitive.
CREATE DATABASE IF NOT EXISTS intelligent DEFAULT CHARACTER SET utf8mb4;
USE intelligent;
CREATE TABLE Employees (EmployeeID INT AUTO_INCREMENT PRIMARY KEY, LastName VARCHAR(50), FirstName VARCHAR(50));
INSERT INTO Employees (LastName, FirstName) VALUES ('王', '五'), ('赵', '六');
CREATE TABLE Version (Software VARCHAR(64) NOT NULL, Hardware VARCHAR(64) NOT NULL, PRIMARY KEY (Software, Hardware));
CREATE TABLE mac_record (Mac VARCHAR(32) NOT NULL PRIMARY KEY, License_ID VARCHAR(64), License_Key VARCHAR(255),
  IP VARCHAR(64), Software VARCHAR(64), Hardware VARCHAR(64), IsAllot VARCHAR(8), OperateTime DATETIME NOT NULL,
  IsMacAllot VARCHAR(8));
CREATE TABLE License (License_ID VARCHAR(64) NOT NULL PRIMARY KEY, License_Key VARCHAR(255) NOT NULL, IP VARCHAR(64),
  Software VARCHAR(64), Hardware VARCHAR(64), IsAllot VARCHAR(8), Mac VARCHAR(32), OperateTime DATETIME NOT NULL,
  CreateTime DATETIME NOT NULL, IsMacAllot VARCHAR(8));
