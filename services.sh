#!/usr/bin/env bash
# Starts what the program needs on this machine: MariaDB running, the database and its user made
# (as config.txt names them), db/schema.sql and db/seed.sql loaded anew, and the API stand-in
# (stubs/api) served by php -S on 127.0.0.1:8765 in the background (its log in api.log).
set -e
cd "$(dirname "$0")"
if ! mysqladmin ping --silent >/dev/null 2>&1; then
    service mariadb start >/dev/null 2>&1 || (mysqld_safe >/dev/null 2>&1 &)
    for i in $(seq 60); do mysqladmin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -uroot <<'SQL'
CREATE DATABASE IF NOT EXISTS roleplay;
CREATE USER IF NOT EXISTS 'roleplay'@'localhost' IDENTIFIED BY 'roleplay';
CREATE USER IF NOT EXISTS 'roleplay'@'127.0.0.1' IDENTIFIED BY 'roleplay';
GRANT ALL ON roleplay.* TO 'roleplay'@'localhost';
GRANT ALL ON roleplay.* TO 'roleplay'@'127.0.0.1';
SQL
cat db/schema.sql db/seed.sql | mysql -uroot roleplay
if ! (exec 3<>/dev/tcp/127.0.0.1/8765) 2>/dev/null; then
    nohup php -S 127.0.0.1:8765 stubs/api/router.php >api.log 2>&1 &
    for i in $(seq 30); do (exec 3<>/dev/tcp/127.0.0.1/8765) 2>/dev/null && break; sleep 0.5; done
fi
echo "services ready: MariaDB (database roleplay) and the API stand-in on 127.0.0.1:8765"
