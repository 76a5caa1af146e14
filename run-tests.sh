#!/usr/bin/env bash
# Builds every part and runs all the tests on a clean checkout, as root. It installs what is
# missing, starts MariaDB on 127.0.0.1, makes the network namespace that URL detection runs in
# with an HTTP listener outside it, and removes all of them when it ends.
set -u
cd "$(dirname "$0")"

missing=""
for need in mono:mono-complete xvfb-run:xvfb xauth:xauth mariadbd:mariadb-server ip:iproute2 gcc:gcc python3:python3; do
  command -v "${need%%:*}" >/dev/null 2>&1 || [ -x "/usr/sbin/${need%%:*}" ] || missing="$missing ${need#*:}"
done
if [ -n "$missing" ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null || exit 1
fi

work=$(mktemp -d)
cleanup() {
  [ -f "$work/http.pid" ] && kill "$(cat "$work/http.pid")" 2>/dev/null
  [ -f "$work/db.pid" ] && kill "$(cat "$work/db.pid")" 2>/dev/null
  while [ -f "$work/db.pid" ]; do sleep 0.5; done
  ip netns del wastest 2>/dev/null
  ip link del wasveth1 2>/dev/null
  rm -rf "$work"
}
trap cleanup EXIT

dotnet build was.slnx -v q -nologo || exit 1

# Settings of the run: the program's state (Mono's registry under HOME, the key file under
# XDG_DATA_HOME) in fresh folders, and its SQL server on this machine.
export MONO_IOMAP=all HOME="$work/home" XDG_DATA_HOME="$work/data" WAS_SQL_SERVER=127.0.0.1
mkdir -p "$HOME" "$XDG_DATA_HOME"

# MariaDB for the usage statistics and domain criteria.
mariadb-install-db --no-defaults --user=root --datadir="$work/db" --auth-root-authentication-method=normal --skip-test-db >/dev/null || exit 1
mariadbd --no-defaults --user=root --datadir="$work/db" --socket="$work/db.sock" --pid-file="$work/db.pid" \
  --bind-address=127.0.0.1 --port=3306 --old-mode=NO_NULL_COLLATION_IDS --log-error="$work/db.log" &
for i in $(seq 60); do mariadb-admin --socket="$work/db.sock" ping >/dev/null 2>&1 && break; sleep 1; done
mariadb --socket="$work/db.sock" -uroot <<'SQL' || { cat "$work/db.log"; exit 1; }
CREATE DATABASE usage_domains CHARACTER SET utf8mb4;
CREATE USER 'usage_user'@'127.0.0.1' IDENTIFIED BY '<password>';
GRANT ALL ON usage_domains.* TO 'usage_user'@'127.0.0.1';
SQL
mariadb --socket="$work/db.sock" -uroot usage_domains < was.evtevo/schema.sql || exit 1

# The namespace: its adapter has an address and a default route via the veth pair's other end.
ip netns del wastest 2>/dev/null; ip link del wasveth1 2>/dev/null
ip netns add wastest &&
ip link add wasveth0 type veth peer name wasveth1 &&
ip link set wasveth0 netns wastest &&
ip addr add 10.213.7.1/24 dev wasveth1 && ip link set wasveth1 up &&
ip netns exec wastest ip addr add 10.213.7.2/24 dev wasveth0 &&
ip netns exec wastest ip link set wasveth0 up &&
ip netns exec wastest ip link set lo up &&
ip netns exec wastest ip route add default via 10.213.7.1 || exit 1
# The listener that detection's requests leave the namespace for, on the veth pair's other end.
mkdir -p "$work/www" || exit 1
python3 -m http.server 18080 --bind 10.213.7.1 --directory "$work/www" >/dev/null 2>&1 &
echo $! > "$work/http.pid"

xvfb-run -a dotnet test tests/was.tests.csproj --no-build --filter "Category!=NetNs"
outside=$?
WAS_NETNS_ADDRESS=10.213.7.2 WAS_NETNS_LISTENER=http://10.213.7.1:18080 ip netns exec wastest xvfb-run -a dotnet test tests/was.tests.csproj --no-build --filter "Category=NetNs"
inside=$?
[ $outside = 0 ] && [ $inside = 0 ]
