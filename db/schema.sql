-- The cellar's database: the tables the controllers query, and the rows no endpoint writes.

CREATE TABLE Druivensoort (druiven_soort_id INT AUTO_INCREMENT PRIMARY KEY, naam VARCHAR(100), beschrijving TEXT, aanmaak_datum DATETIME, update_datum DATETIME);
CREATE TABLE Wijn_soort (wijnsoort_id INT AUTO_INCREMENT PRIMARY KEY, naam VARCHAR(100));
CREATE TABLE Pers_programma (pers_programma_id INT AUTO_INCREMENT PRIMARY KEY, omschrijving TEXT, aanmaak_datum DATETIME, update_datum DATETIME);
CREATE TABLE Raspi (raspi_id INT AUTO_INCREMENT PRIMARY KEY, naam VARCHAR(100), ip VARCHAR(45));
CREATE TABLE Raspi_poort (poort_id INT AUTO_INCREMENT PRIMARY KEY, poort INT);
CREATE TABLE Sensortype (sensor_type_id INT AUTO_INCREMENT PRIMARY KEY, naam VARCHAR(100), eenheid VARCHAR(20), kommagetal TINYINT(1), tijdsinterval_sec INT, aanmaak_datum DATETIME, update_datum DATETIME);
CREATE TABLE Vat (vat_id INT AUTO_INCREMENT PRIMARY KEY, label VARCHAR(100), opmerking TEXT, beschikbaar TINYINT(1), online TINYINT(1), manueel TINYINT(1), raspi_id INT, poort_id INT, aanmaak_datum DATETIME, update_datum DATETIME);
CREATE TABLE Sensor (sensor_id INT AUTO_INCREMENT PRIMARY KEY, vat_id INT, sensor_type_id INT, aansluitpin INT, beschikbaar TINYINT(1), aanmaak_datum DATETIME);
CREATE TABLE Alarm (alarm_id INT AUTO_INCREMENT PRIMARY KEY, sensor_id INT, activatiewaarde DOUBLE, groter_dan TINYINT(1), standaard TINYINT(1) DEFAULT 0, actief TINYINT(1), bevestig TINYINT(1), aanmaak_datum DATETIME, update_datum DATETIME);
CREATE TABLE Gebruiker (gebruiker_id INT AUTO_INCREMENT PRIMARY KEY, email VARCHAR(255), voornaam VARCHAR(100), achternaam VARCHAR(100), telefoonnummer VARCHAR(30), rol VARCHAR(30), actief TINYINT(1), aanmaak_datum DATETIME, hashed_wachtwoord VARCHAR(100), salt VARCHAR(100));
CREATE TABLE Logboek (logboek_id INT AUTO_INCREMENT PRIMARY KEY, gebruiker_id INT, pers_programma_id INT, druiven_soort_id INT, wijnsoort_id INT, vat_id INT, opmerkingen TEXT, manueel TINYINT(1), aanmaak_datum DATETIME, update_datum DATETIME, eind_datum DATETIME);
CREATE TABLE Melding (melding_id INT AUTO_INCREMENT PRIMARY KEY, gebruiker_id INT, alarm_id INT, boodschap TEXT, bevestig TINYINT(1) DEFAULT 0, aanmaak_datum DATETIME DEFAULT CURRENT_TIMESTAMP);
CREATE TABLE Toezichthouder (toezichthouder_id INT AUTO_INCREMENT PRIMARY KEY, niveau INT, gebruiker_id INT, start_datum DATE, eind_datum DATE);
CREATE TABLE Web_instelling (web_instelling_id INT AUTO_INCREMENT PRIMARY KEY, naam VARCHAR(100), waarde VARCHAR(255));

-- In the order the code reads them: 0 SendGrid key, 1 Twilio token, 2 website, 3 Twilio SID, 4 Twilio number.
INSERT INTO Web_instelling (naam, waarde) VALUES ('SendGrid API sleutel', ''), ('Twilio sleutel', ''), ('Website', 'http://localhost:5000'), ('Twilio SID', ''), ('Twilio telefoonnummer', '');
INSERT INTO Sensortype (naam, eenheid, kommagetal, tijdsinterval_sec, aanmaak_datum, update_datum) VALUES ('Temperatuur', '°C', 1, 60, NOW(), NOW()), ('Druk', 'bar', 1, 60, NOW(), NOW());
INSERT INTO Raspi_poort (poort) VALUES (1), (2), (3), (4);
-- Administrator admin@cyvevia.example, password admin (hash and salt from PasswordHashProvider).
INSERT INTO Gebruiker (email, voornaam, achternaam, telefoonnummer, rol, actief, aanmaak_datum, hashed_wachtwoord, salt)
VALUES ('admin@cyvevia.example', 'Admin', 'CyveVia', '+32400000000', 'administrator', 1, NOW(), 'L8zi2M3EiIbmoPQjAxUOFnueaUGIJUtEb4W5BsOrHvo=', 'TsHVWruSHRranTzkoA2B9w==');
