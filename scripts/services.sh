#!/usr/bin/env bash
# Installs (Debian packages) and starts what SynoLia needs on this machine, all on 127.0.0.1:
# MariaDB on port 3307 with a fresh database from db/SynoLia.sql, the SQL Server stand-in stubs/SqlServer
# on port 14330 and the SMTP sink (aiosmtpd) on port 2525, which prints every mail to $SYNOLIA_RUN/smtp.log.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run=${SYNOLIA_RUN:-/tmp/synolia}
mkdir -p "$run"

if ! command -v mono >/dev/null || ! command -v mariadbd >/dev/null || ! /usr/bin/python3 -c "import aiosmtpd" 2>/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete mariadb-server python3-aiosmtpd
fi

wait_for_port() {
  for _ in $(seq 1 120); do
    if (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; then return 0; fi
    sleep 0.5
  done
  echo "nothing listens on port $1" >&2
  return 1
}

stop() {
  if [ -f "$run/$1.pid" ]; then kill "$(cat "$run/$1.pid")" 2>/dev/null || true; rm -f "$run/$1.pid"; sleep 1; fi
}

db="mariadb -uroot --socket=$run/mysql.sock"
if ! $db -e "SELECT 1" >/dev/null 2>&1; then
  rm -rf "$run/data"
  mariadb-install-db --datadir="$run/data" --user=root --auth-root-authentication-method=normal >"$run/mariadb-install.log"
  setsid mariadbd --datadir="$run/data" --user=root --port=3307 --bind-address=127.0.0.1 \
    --socket="$run/mysql.sock" --skip-log-bin >"$run/mariadb.log" 2>&1 &
  wait_for_port 3307
fi
$db <<'SQL'
DROP DATABASE IF EXISTS synolia;
CREATE DATABASE synolia CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'synolia'@'localhost' IDENTIFIED BY 'synolia';
CREATE USER IF NOT EXISTS 'synolia'@'127.0.0.1' IDENTIFIED BY 'synolia';
GRANT ALL ON synolia.* TO 'synolia'@'localhost';
GRANT ALL ON synolia.* TO 'synolia'@'127.0.0.1';
SQL
$db synolia <"$root/db/SynoLia.sql"

stop sqlserver
dotnet build "$root/stubs/SqlServer" -o "$run/sqlserver" >"$run/sqlserver-build.log"
setsid dotnet "$run/sqlserver/SqlServer.dll" 14330 \
  "Server=127.0.0.1;Port=3307;Database=synolia;User ID=synolia;Password=synolia" >"$run/sqlserver.log" 2>&1 &
echo $! >"$run/sqlserver.pid"
wait_for_port 14330

stop smtp
# Mono's SmtpClient sends a plain-ASCII HTML body as one 7-bit line, longer than aiosmtpd's default limit.
setsid /usr/bin/python3 -u -c "from aiosmtpd.smtp import SMTP; SMTP.line_length_limit = 1 << 20
from aiosmtpd.main import main; main()" -n -l 127.0.0.1:2525 >"$run/smtp.log" 2>&1 &
echo $! >"$run/smtp.pid"
wait_for_port 2525
