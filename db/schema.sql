-- The tables and columns as the game's code names them ([Column] attributes, its SQL, the API's
-- filters). JSON columns hold JSON text. Loaded anew by services.sh.
DROP TABLE IF EXISTS Users, RolePlay, StatsData, EstateData, Army, Battalion, UnitData, Unit, WarCharacter,
    WarField, GameCharacters, GameCharactersModifier, PlayerStats, PlayerBar, PlayerSubStat, PlayerSpecialStat;

CREATE TABLE Users (id INT AUTO_INCREMENT PRIMARY KEY, login VARCHAR(64) NOT NULL UNIQUE, password VARCHAR(64) NOT NULL, roles TEXT);
CREATE TABLE RolePlay (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(64), rule TEXT);
CREATE TABLE StatsData (id INT AUTO_INCREMENT PRIMARY KEY, rpId INT, statType VARCHAR(16), name VARCHAR(64), `order` INT,
    color VARCHAR(8), shortName VARCHAR(16), effect TEXT);
CREATE TABLE EstateData (id INT AUTO_INCREMENT PRIMARY KEY, playerOwnerId VARCHAR(16), rolePlayId VARCHAR(16), regionId INT,
    estateTypeId VARCHAR(16), generalInfo TEXT);
CREATE TABLE Army (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(64), rpId INT, idOwner VARCHAR(16), idGeneral VARCHAR(16),
    listOfBattalionPerId TEXT);
CREATE TABLE Battalion (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(64), rpId INT, idOwner VARCHAR(16), idLieutenant VARCHAR(16),
    listOfUnitsPerId TEXT);
CREATE TABLE UnitData (id INT AUTO_INCREMENT PRIMARY KEY, rpId INT, name VARCHAR(64), basePower DOUBLE, baseLife DOUBLE,
    unitType VARCHAR(32), unitElements TEXT, IdHowToObtain VARCHAR(16), generalInfo TEXT, picture VARCHAR(64));
CREATE TABLE Unit (id INT AUTO_INCREMENT PRIMARY KEY, rpId INT, idOwner INT, name VARCHAR(64), idUnitData VARCHAR(16), power DOUBLE,
    life DOUBLE, exp INT, `rank` VARCHAR(32), specificInfo TEXT, quantity INT);
CREATE TABLE WarCharacter (idCharacter VARCHAR(16) NOT NULL, rpId INT NOT NULL, listOfPowerPerName TEXT, currentAction VARCHAR(64),
    UNIQUE KEY character_in_roleplay (idCharacter, rpId));
CREATE TABLE WarField (id INT AUTO_INCREMENT PRIMARY KEY, rpId INT, warFieldName VARCHAR(64), rightArmyId VARCHAR(16),
    leftArmyId VARCHAR(16), tileId INT, otherInfo TEXT);
CREATE TABLE GameCharacters (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(64), money INT, timeUnit INT, userId INT, otherInfo TEXT,
    exp INT, level INT, rpId INT, isWarCharacter TINYINT);
CREATE TABLE GameCharactersModifier (targetStatIdWithPrefix VARCHAR(16) NOT NULL, gameCharacterId INT NOT NULL,
    statModifierName VARCHAR(64) NOT NULL, sourceId VARCHAR(16), modifierNumber INT,
    UNIQUE KEY modifier_of_stat (targetStatIdWithPrefix, gameCharacterId, statModifierName));
CREATE TABLE PlayerStats (gameCharacterId INT, statId INT, base INT, mj INT, stuff INT, bonus INT, baseCheck INT, mjCheck INT,
    stuffCheck INT, bonusCheck INT);
CREATE TABLE PlayerBar (gameCharacterId INT, statId INT, currentValue INT, baseMax INT, mjMax INT, stuffMax INT, bonusMax INT);
CREATE TABLE PlayerSubStat (gameCharacterId INT, statId INT, base INT, mj INT, stuff INT, bonus INT);
CREATE TABLE PlayerSpecialStat (gameCharacterId INT, statId INT, base INT, mj INT, stuff INT, bonus INT);
