-- The example database of the site's save points, for MariaDB behind the SQL Server stand-in.
CREATE DATABASE IF NOT EXISTS FenriTro;
USE FenriTro;

CREATE TABLE IF NOT EXISTS Users (
  id INT AUTO_INCREMENT PRIMARY KEY,
  login VARCHAR(50) NOT NULL UNIQUE,
  email VARCHAR(100) NOT NULL,
  userTrack VARCHAR(400) NOT NULL
);

CREATE TABLE IF NOT EXISTS RegistrationLog (
  id INT AUTO_INCREMENT PRIMARY KEY,
  login VARCHAR(50) NOT NULL,
  email VARCHAR(100) NOT NULL
);

DELIMITER //

-- Save point signup: inserts the user and returns the new id; a login that exists is refused.
CREATE OR REPLACE PROCEDURE CreateUserOnline(IN login VARCHAR(50), IN email VARCHAR(100), IN userTrack VARCHAR(400), OUT id INT)
BEGIN
  IF EXISTS (SELECT 1 FROM Users u WHERE u.login = login) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'This login is already taken.';
  END IF;
  INSERT INTO Users (login, email, userTrack) VALUES (login, email, userTrack);
  SET id = LAST_INSERT_ID();
END //

-- Save point logRegistration (autoParam="Y"): its parameters are asked of the server.
CREATE OR REPLACE PROCEDURE LogRegistration(IN login VARCHAR(50), IN email VARCHAR(100))
BEGIN
  INSERT INTO RegistrationLog (login, email) VALUES (login, email);
END //

DELIMITER ;
