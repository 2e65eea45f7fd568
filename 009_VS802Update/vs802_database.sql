-- Schema of vs802_database, the store of 009 VS802_Update when App.config DataMode is not "File"
-- (Cls/DBHelper: localhost:3307, root). time is text 'yyyy-MM-dd HH:mm:ss' as Update_historySv writes
-- and compares it; the UNIQUE keys are what "insert ignore" skips on.
CREATE DATABASE IF NOT EXISTS vs802_database DEFAULT CHARACTER SET utf8;
USE vs802_database;
CREATE TABLE IF NOT EXISTS equipment (
  id INT AUTO_INCREMENT PRIMARY KEY,
  equip_type VARCHAR(2) NOT NULL, equip_number VARCHAR(10) NOT NULL, equip_xinghao VARCHAR(50),
  hardware_version VARCHAR(100), software_version VARCHAR(100), MCU_version VARCHAR(100),
  IP VARCHAR(15), MAC VARCHAR(17), comments VARCHAR(100), sec_code VARCHAR(50), protocol VARCHAR(10),
  UNIQUE KEY equip_key (equip_type, equip_number)
);
CREATE TABLE IF NOT EXISTS update_history (
  id INT AUTO_INCREMENT PRIMARY KEY,
  equip_type VARCHAR(2) NOT NULL, equip_number VARCHAR(10) NOT NULL,
  old_version VARCHAR(100) NULL, new_version VARCHAR(100) NULL,
  time VARCHAR(19) NOT NULL, success VARCHAR(1) NOT NULL,
  UNIQUE KEY history_key (equip_type, equip_number, time)
);
