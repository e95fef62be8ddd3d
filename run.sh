#!/usr/bin/env bash
# ./run.sh test: builds and runs the tests on a fresh test database.
# ./run.sh start: the API on http://localhost:5000, its database created and loaded when missing.
# Both install and start MariaDB when needed, and start the mail and SMS stub (stubs/mail_sms_stub.py).
set -euo pipefail
cd "$(dirname "$0")"
case "${1:-}" in test|start) ;; *) echo "usage: $0 test|start" >&2; exit 2 ;; esac

command -v mariadbd >/dev/null || { apt-get update -qq; DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null; }
mariadb -e 'SELECT 1' >/dev/null 2>&1 || service mariadb start >/dev/null
mariadb -e "CREATE USER IF NOT EXISTS cyvevia@localhost IDENTIFIED BY 'cyvevia'; GRANT ALL ON \`cyvevia%\`.* TO cyvevia@localhost"
load() { mariadb -e "CREATE DATABASE $1" && mariadb "$1" < db/schema.sql; }

export STUB_OUTBOX=$PWD/stubs/outbox.jsonl
python3 stubs/mail_sms_stub.py --port 8025 --outbox "$STUB_OUTBOX" --cert stubs/cert.pem &
stub=$!
trap 'kill $stub' EXIT
# Mail and SMS go through the stub while the API runs; restore and build go to NuGet as usual.
running=(env HTTPS_PROXY=http://127.0.0.1:8025 SSL_CERT_FILE="$PWD/stubs/cert.pem")

if [ "$1" = test ]; then
  mariadb -e 'DROP DATABASE IF EXISTS cyvevia_test'
  load cyvevia_test
  dotnet build tests
  "${running[@]}" ConnectionStrings__CyveVia='Server=localhost;Database=cyvevia_test;User ID=cyvevia;Password=cyvevia' dotnet test tests --no-build
else
  mariadb -e 'USE cyvevia' 2>/dev/null || load cyvevia
  dotnet build src
  "${running[@]}" dotnet run --no-build --project src --urls http://localhost:5000
fi
