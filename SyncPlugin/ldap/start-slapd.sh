#!/bin/bash
# Starts Debian's slapd for SyncPlugin on 127.0.0.1:PORT with its schema and base entries.
# Usage: start-slapd.sh DATADIR [PORT] ; admin password from LDAP_ADMIN_PW (default "secret").
# Stop: kill $(cat DATADIR/slapd.pid)
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dir=$(mkdir -p "$1" && cd "$1" && pwd); port=${2:-389}; pw=${LDAP_ADMIN_PW:-secret}
[ -f "$dir/slapd.pid" ] && kill "$(cat "$dir/slapd.pid")" 2>/dev/null && sleep 1
rm -rf "$dir/branedex" "$dir/cryptoplusstore" "$dir/corp"; mkdir -p "$dir/branedex" "$dir/cryptoplusstore" "$dir/corp"
sed -e "s#@DIR@#$dir#g" -e "s#@PW@#$pw#g" -e "s#@SCHEMA@#$here/crp.schema#g" "$here/slapd.conf.in" > "$dir/slapd.conf"
slapd -f "$dir/slapd.conf" -h "ldap://127.0.0.1:$port/"
for i in $(seq 50); do ldapsearch -x -H "ldap://127.0.0.1:$port" -b "" -s base >/dev/null 2>&1 && break; sleep 0.2; done
for root in dc=branedex dc=cryptoplusstore dc=corp,dc=local; do
  awk -v r="$root" 'BEGIN{RS=""; ORS="\n\n"} $0 ~ ("dn: [^\n]*" r "\n") || $0 ~ ("dn: " r "$")' "$here/base.ldif" |
    ldapadd -x -c -H "ldap://127.0.0.1:$port" -D "cn=admin,$root" -w "$pw" >/dev/null
done
echo "slapd on ldap://127.0.0.1:$port (pid $(cat "$dir/slapd.pid"))"
