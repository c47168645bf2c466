<?php
// Stand-in for the game's PHP web API (not in the project), run by
// `php -S 127.0.0.1:8765 stubs/api/router.php` over MariaDB. Each call is a form POST carrying the
// database login (servername, username, password, dbname) and its own fields:
//   {path}/readSQL.php   requeteSQL: runs every statement it is given, as given; with parameters
//                        (a JSON array), one statement whose ? take them
//   {path}/Users.php     login: that user's rows
//   unityPHP/{Endpoint}.php: the endpoint's rows, filtered by its fields (values as parameters)
// JSON text columns are sent as JSON; an SQL error answers 500 with its message, an unknown endpoint 404.
mysqli_report(MYSQLI_REPORT_ERROR | MYSQLI_REPORT_STRICT);

$endpoints = [
    'RolePlayData' => ['SELECT * FROM RolePlay', ['idRolePlay' => 'id']],
    'StatsData' => ['SELECT * FROM StatsData', ['idRolePlay' => 'rpId', 'statType' => 'statType']],
    'EstateData' => ['SELECT * FROM EstateData', ['idRolePlay' => 'rolePlayId', 'gameCharacterId' => 'playerOwnerId']],
    'Army' => ['SELECT * FROM Army', ['idRolePlay' => 'rpId']],
    'Battalion' => ['SELECT * FROM Battalion', ['idRolePlay' => 'rpId']],
    'UnitData' => ['SELECT * FROM UnitData', ['idRolePlay' => 'rpId']],
    'Unit' => ['SELECT * FROM Unit', ['idRolePlay' => 'rpId']],
    'WarCharacter' => ["SELECT w.*, g.name FROM WarCharacter w LEFT JOIN GameCharacters g ON w.idCharacter = CONCAT('0G', g.id)",
        ['idRolePlay' => 'w.rpId']],
    'WarField' => ['SELECT * FROM WarField', ['idRolePlay' => 'rpId']],
    'GameCharacters' => ['SELECT * FROM GameCharacters', ['idRolePlay' => 'rpId', 'userId' => 'userId']],
    'GameCharactersModifier' => ['SELECT * FROM GameCharactersModifier', ['gameCharacterId' => 'gameCharacterId']],
    'PlayerStats' => ['SELECT * FROM PlayerStats', ['gameCharacterId' => 'gameCharacterId']],
    'PlayerBar' => ['SELECT * FROM PlayerBar', ['gameCharacterId' => 'gameCharacterId']],
    'PlayerSubStat' => ['SELECT * FROM PlayerSubStat', ['gameCharacterId' => 'gameCharacterId']],
    'PlayerSpecialStat' => ['SELECT * FROM PlayerSpecialStat', ['gameCharacterId' => 'gameCharacterId']],
    'Users' => ['SELECT id, login, password, roles FROM Users', ['login' => 'login']],
];

function answer($rows)
{
    foreach ($rows as &$row) {
        foreach ($row as &$value) {
            if (is_string($value) && in_array(substr($value, 0, 1), ['{', '['])) {
                $json = json_decode($value);
                if ($json !== null) $value = $json;
            }
        }
    }
    header('Content-Type: application/json');
    echo json_encode($rows, JSON_UNESCAPED_UNICODE);
}

$endpoint = basename(parse_url($_SERVER['REQUEST_URI'], PHP_URL_PATH), '.php');
if ($endpoint !== 'readSQL' && !isset($endpoints[$endpoint])) {
    http_response_code(404);
    echo "Unknown endpoint $endpoint";
    return;
}
try {
    $db = new mysqli($_POST['servername'] ?? '', $_POST['username'] ?? '', $_POST['password'] ?? '', $_POST['dbname'] ?? '');
    $db->set_charset('utf8mb4');
    if ($endpoint === 'readSQL') {
        if (isset($_POST['parameters'])) {
            $result = $db->execute_query($_POST['requeteSQL'] ?? '', json_decode($_POST['parameters']));
            answer($result === true ? [] : $result->fetch_all(MYSQLI_ASSOC));
            return;
        }
        $rows = [];
        $db->multi_query($_POST['requeteSQL'] ?? '');
        do {
            if ($result = $db->store_result()) $rows = $result->fetch_all(MYSQLI_ASSOC);
        } while ($db->more_results() && $db->next_result());
        answer($rows);
        return;
    }
    [$sql, $filters] = $endpoints[$endpoint];
    $where = [];
    $values = [];
    foreach ($filters as $field => $column) {
        if (isset($_POST[$field])) {
            $where[] = "$column = ?";
            $values[] = $_POST[$field];
        }
    }
    if ($where) $sql .= ' WHERE ' . implode(' AND ', $where);
    answer($db->execute_query($sql, $values)->fetch_all(MYSQLI_ASSOC));
} catch (mysqli_sql_exception $e) {
    http_response_code(500);
    echo $e->getMessage();
}
