#!/usr/bin/env bash
# Builds everything and runs every test under Mono; the last line is "N passed, N failed".
set -u
cd "$(dirname "$0")/.."
dotnet build Dornerel.sln -nologo -v q || exit 1
export MONO_IOMAP=all
# The certificate stand-in's folder, shared by the tests and the broker stand-in
export MELRATIX_CERT_DIR=$(mktemp -d)
# Stand-ins the tests talk to; stopped when this script ends.
pids=()
trap 'kill "${pids[@]}" 2>/dev/null; wait 2>/dev/null; rm -rf "$MELRATIX_CERT_DIR" "$SFTP_ROOT" "$ftp_root" "$sshd_dir" "$db_dir"' EXIT
wait_port() { for _ in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null && return 0; sleep 0.2; done; echo "port $1 did not open"; return 1; }
mono stubs/BrokerServer/bin/Debug/net48/BrokerServer.exe & pids+=($!)
mono stubs/LdapServer/bin/Debug/net48/LdapServer.exe > /dev/null & pids+=($!)
# SQL Server stand-in: MariaDB with the schema, and the TDS listener in front of it
db_dir=$(mktemp -d)
mariadb-install-db --user=root --datadir="$db_dir/data" > /dev/null 2>&1 || { echo "mariadb-install-db failed"; exit 1; }
mariadbd --user=root --datadir="$db_dir/data" --socket="$db_dir/sock" --port=33061 --bind-address=127.0.0.1 > /dev/null 2>&1 & pids+=($!)
for _ in $(seq 100); do mariadb --socket="$db_dir/sock" -e "SELECT 1" > /dev/null 2>&1 && break; sleep 0.2; done
mariadb --socket="$db_dir/sock" -e "CREATE USER 'tds'@'127.0.0.1' IDENTIFIED BY 'Tds-Pass1'; GRANT ALL ON *.* TO 'tds'@'127.0.0.1';" || exit 1
mariadb --socket="$db_dir/sock" < Dornerel.SDK.Utility/sql/schema.sql || exit 1
mono stubs/SqlServer/bin/Debug/net48/SqlServer.exe 14330 "Server=127.0.0.1;Port=33061;User ID=tds;Password=Tds-Pass1" sa Dornerel-Sa1 > /dev/null & pids+=($!)
# FTP (pyftpdlib) and SFTP (sshd) servers with a user made for the tests
export FTP_PORT=2121 SFTP_PORT=2222 SFTP_ROOT=$(mktemp -d)
ftp_root=$(mktemp -d) sshd_dir=$(mktemp -d)
/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p $FTP_PORT -w -d "$ftp_root" -u dornerel -P Ftp-Pass1 2>/dev/null & pids+=($!)
id dornerel >/dev/null 2>&1 || useradd -M -d "$SFTP_ROOT" -s /bin/sh dornerel
echo 'dornerel:Sftp-Pass1' | chpasswd
chown dornerel "$SFTP_ROOT"
mkdir -p /run/sshd
ssh-keygen -q -t ed25519 -N "" -f "$sshd_dir/hostkey"
printf 'Port %s\nListenAddress 127.0.0.1\nHostKey %s/hostkey\nPidFile %s/sshd.pid\nPasswordAuthentication yes\nUsePAM yes\nStrictModes no\nAllowUsers dornerel\nSubsystem sftp internal-sftp\n' \
  $SFTP_PORT "$sshd_dir" "$sshd_dir" > "$sshd_dir/sshd_config"
/usr/sbin/sshd -D -e -f "$sshd_dir/sshd_config" 2>/dev/null & pids+=($!)
for port in 8080 389 14330 $FTP_PORT $SFTP_PORT; do wait_port $port || exit 1; done
out=$(mktemp)
# A display for ucClient (a UserControl): Xvfb on the first free display, used once its socket is up
display=99; while [ -e /tmp/.X$display-lock ]; do display=$((display + 1)); done
Xvfb :$display -screen 0 1024x768x24 -nolisten tcp > /dev/null 2>&1 & pids+=($!)
for _ in $(seq 100); do [ -S /tmp/.X11-unix/X$display ] && break; sleep 0.1; done
DISPLAY=:$display mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe \
  tests/bin/Debug/net48/Dornerel.Tests.dll -noshadow 2>&1 | tee "$out"
rc=${PIPESTATUS[0]}
sum=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' "$out" | tail -1)
rm -f "$out"
set -- $(echo "$sum" | tr -dc '0-9 ')
[ $# -eq 4 ] || { echo "0 passed, 1 failed"; exit 1; }
echo "$(( $1 - $2 - $3 - $4 )) passed, $(( $2 + $3 )) failed"
exit $rc
