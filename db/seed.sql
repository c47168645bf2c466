-- The plainest content with which every part of the game runs: role-play 1 and its rule, two stats (one moving a
-- bar by statModifiers, one giving a sub-stat a statRule bonus), each linked to its own sub-stat, a
-- bar, a special stat, two users (passwords alice123 and bob123) with one character each, and a war
-- field between two armies of unequal size.
INSERT INTO Users (id, login, password, roles) VALUES
    (1, 'alice', SHA2('alice123', 256), '["player"]'),
    (2, 'bob', SHA2('bob123', 256), '["player"]');

INSERT INTO RolePlay (id, name, rule) VALUES
    (1, 'Demo', '{"accuracy": {"rule": "checkLevel", "levelCheck": {"1": 5, "2": 10}, "dice": "d20", "critical": 1}}');

INSERT INTO StatsData (id, rpId, statType, name, `order`, color, shortName, effect) VALUES
    (1, 1, 'Stat', 'Strength', 1, 'c0392b', 'STR', '{"substatLink": "SB5", "statModifiers": {"HPPLUS": {"statId": "0B3", "step": 4, "value": 1}}}'),
    (2, 1, 'Stat', 'Agility', 2, '27ae60', 'AGI', '{"substatLink": "SB6", "statRule": {"dodge": {"rule1": "SB6"}}}'),
    (3, 1, 'Bar', 'Life', 1, 'e74c3c', 'HP', '{"isVisible": true}'),
    (5, 1, 'SubStat', 'Might', 1, '922b21', 'MGT', '{}'),
    (6, 1, 'SubStat', 'Dodge', 2, '1e8449', 'DDG', '{}'),
    (7, 1, 'SpecialStat', 'Luck', 1, 'f1c40f', 'LCK', '{}');

INSERT INTO GameCharacters (id, name, money, timeUnit, userId, otherInfo, exp, level, rpId, isWarCharacter) VALUES
    (1, 'Aldric', 100, 0, 1, NULL, 0, 1, 1, 0),
    (2, 'Brena', 50, 0, 2, NULL, 0, 1, 1, 0);

INSERT INTO PlayerStats (gameCharacterId, statId, base, mj, stuff, bonus, baseCheck, mjCheck, stuffCheck, bonusCheck) VALUES
    (1, 1, 6, 0, 0, 0, 0, 0, 0, 0), (1, 2, 3, 0, 0, 0, 0, 0, 0, 0),
    (2, 1, 4, 0, 0, 0, 0, 0, 0, 0), (2, 2, 5, 0, 0, 0, 0, 0, 0, 0);
INSERT INTO PlayerBar (gameCharacterId, statId, currentValue, baseMax, mjMax, stuffMax, bonusMax) VALUES
    (1, 3, 20, 20, 0, 0, 0), (2, 3, 20, 20, 0, 0, 0);
INSERT INTO PlayerSubStat (gameCharacterId, statId, base, mj, stuff, bonus) VALUES
    (1, 5, 1, 0, 0, 0), (1, 6, 0, 0, 0, 0), (2, 5, 0, 0, 0, 0), (2, 6, 0, 0, 0, 0);
INSERT INTO PlayerSpecialStat (gameCharacterId, statId, base, mj, stuff, bonus) VALUES
    (1, 7, 2, 0, 0, 0), (2, 7, 1, 0, 0, 0);

INSERT INTO UnitData (id, rpId, name, basePower, baseLife, unitType, unitElements, IdHowToObtain, generalInfo, picture) VALUES
    (1, 1, 'Archer', 5, 10, 'Range', '["Air"]', '', '{"KeyWord": ["Initiativ"]}', 'archer'),
    (2, 1, 'Guard', 4, 12, 'Melee', '["Earth"]', '', '{"KeyWord": ["Redirect"]}', 'guard'),
    (3, 1, 'Soldier', 3, 8, 'Melee', '[]', '', '{}', 'soldier');
INSERT INTO Unit (id, rpId, idOwner, name, idUnitData, power, life, exp, `rank`, specificInfo, quantity) VALUES
    (1, 1, 1, NULL, '1', 10, 10, 0, 'Recruit', '{}', 10),
    (2, 1, 1, NULL, '2', 6, 12, 0, 'Recruit', '{}', 5),
    (3, 1, 1, NULL, '3', 5.4, 8, 0, 'Recruit', '{}', 8),
    (4, 1, 2, NULL, '3', 6.6, 8, 0, 'Recruit', '{}', 12),
    (5, 1, 2, 'Shieldwall', '2', 6.4, 12, 0, 'Veteran', '{}', 6);
INSERT INTO Battalion (id, name, rpId, idOwner, idLieutenant, listOfUnitsPerId) VALUES
    (1, 'Vanguard', 1, '1', '0G2', '["1", "2"]'),
    (2, 'Rearguard', 1, '1', NULL, '["3"]'),
    (3, 'Raiders', 1, '2', NULL, '["4", "5"]');
INSERT INTO Army (id, name, rpId, idOwner, idGeneral, listOfBattalionPerId) VALUES
    (1, 'Blue Legion', 1, '1', NULL, '["1", "2"]'),
    (2, 'Red Horde', 1, '2', NULL, '["3"]');
INSERT INTO WarCharacter (idCharacter, rpId, listOfPowerPerName, currentAction) VALUES ('0G2', 1, '["default"]', 'Defend');
INSERT INTO WarField (id, rpId, warFieldName, rightArmyId, leftArmyId, tileId, otherInfo) VALUES
    (1, 1, 'Northern Pass', '1', '2', 1, '{"whoCanSee": "*"}');
