#!/bin/bash
# STAND-IN for the accredited-CA list (TSLExt.1.0.xml) and the CAs' CRL distribution points that DownloadPlugin
# reads. Made once with openssl into ~/.crypto-de-tsl: two test CAs ("Test CA One", self-signed, and
# "Test CA Two", issued by it), and the GOST R 34.10-2012 signer certificate "Crypto+ Download Service" with its own CA
# ("Test CA Download Service", put into the machine's Trust store, its CRL into the user's CA store), the certificate in the My store and
# its key in the GOST key containers of stubs/CryptoApi (openssl's gost engine, Debian libengine-gost-openssl).
# Into <dir>: new CRLs of CA One and Two (crl/), their certificates (one.pem, two.pem), a TSL naming both (version 2)
# with their certificates and CRL addresses under <url> (Test CA One lists a dead address before the working one,
# Test CA Two only a dead one), and a CheckConfig.xml (version 2). Serve <dir> with
# `python3 -m http.server --bind 127.0.0.1 <port>` at <url>.
# Usage: make-test-tsl.sh <dir> <url>   (prints the signer certificate's serial number)
set -euo pipefail
dir="$1"; url="${2%/}"
here="$(cd "$(dirname "$0")" && pwd)"
mkdir -p "$dir/crl" "$HOME/.crypto-de-tsl"
cd "$HOME/.crypto-de-tsl"

if [ ! -f ds.p8 ]; then
  cat > ca.cnf <<'CNF'
[ca]
default_ca = test_ca
[test_ca]
dir = .
database = index.txt
crlnumber = crlnumber
default_md = sha256
default_crl_days = 365
[ca_ext]
basicConstraints = critical, CA:true
keyUsage = critical, keyCertSign, cRLSign
subjectKeyIdentifier = hash
authorityKeyIdentifier = keyid
[user_ext]
basicConstraints = CA:false
keyUsage = critical, digitalSignature, nonRepudiation, keyEncipherment, dataEncipherment
subjectKeyIdentifier = hash
authorityKeyIdentifier = keyid
[crl_ext]
authorityKeyIdentifier = keyid
CNF
  for n in ds-ca one two; do
    : > $n.index; echo 01 > $n.crlnumber
    sed -e "s/^database = .*/database = $n.index/" -e "s/^crlnumber = .*/crlnumber = $n.crlnumber/" ca.cnf > $n.cnf
  done
  openssl req -x509 -newkey rsa:2048 -nodes -keyout ds-ca.key -out ds-ca.pem -days 3650 -config ca.cnf -extensions ca_ext \
    -subj "/C=RU/O=Test PKI/CN=Test CA Download Service" 2>/dev/null
  openssl req -x509 -newkey rsa:2048 -nodes -keyout one.key -out one.pem -days 3650 -config ca.cnf -extensions ca_ext \
    -subj "/C=RU/O=Test PKI/CN=Test CA One" 2>/dev/null
  openssl req -new -newkey rsa:2048 -nodes -keyout two.key -out two.csr -subj "/C=RU/O=Test PKI/CN=Test CA Two" 2>/dev/null
  openssl x509 -req -in two.csr -CA one.pem -CAkey one.key -set_serial 0x2002 -days 3650 -out two.pem \
    -extfile ca.cnf -extensions ca_ext 2>/dev/null
  openssl genpkey -engine gost -algorithm gost2012_256 -pkeyopt paramset:A -out ds.key 2>/dev/null
  openssl req -engine gost -new -key ds.key -out ds.csr -subj "/C=RU/O=Test PKI/CN=Crypto\\+ Download Service" 2>/dev/null
  openssl x509 -engine gost -req -in ds.csr -CA ds-ca.pem -CAkey ds-ca.key -set_serial 0x3001 -days 3650 -out ds.pem \
    -extfile ca.cnf -extensions user_ext 2>/dev/null
  openssl x509 -in ds.pem -outform DER -out ds.cer
  openssl pkey -engine gost -in ds.key -outform DER -out ds.p8 2>/dev/null
fi

crl() { # <ca> <crl file (DER)>
  openssl ca -gencrl -config $1.cnf -cert $1.pem -keyfile $1.key -crlexts crl_ext -out $1.crl.pem 2>/dev/null
  openssl crl -in $1.crl.pem -outform DER -out "$2"
}
crl ds-ca ds-ca.crl
cp ds-ca.pem ds-ca.crt
# machine store (testpki's cert-sync --user empties the user's Trust); a CA of that name made in another HOME goes first
certmgr -list -c -m Trust | awk '/Subject Name:/ { s = $0 } /Unique Hash:/ && s ~ /Test CA Download Service/ { print $3 }' |
  while read -r hash; do certmgr -del -c -m Trust "$hash" > /dev/null; done
certmgr -add -c -m Trust ds-ca.crt > /dev/null
certmgr -add -crl CA ds-ca.crl > /dev/null
certmgr -list -c My | awk '/Subject Name:/ { s = $0 } /Unique Hash:/ && s ~ /Crypto\+ Download Service/ { print $3 }' |
  while read -r hash; do certmgr -del -c My "$hash" > /dev/null; done
certmgr -add -c My ds.cer > /dev/null
mkdir -p "${XDG_CONFIG_HOME:-$HOME/.config}/.mono/gost-containers"
cp ds.p8 "${XDG_CONFIG_HOME:-$HOME/.config}/.mono/gost-containers/crypto-de-download-service.p8"

ski() { openssl x509 -in $1.pem -noout -ext subjectKeyIdentifier | tail -1 | tr -d ' :'; }
ca() { # <ca> <short name> <registry number> <crl addresses...>
  local name="$1" short="$2" number="$3"; shift 3
  local addresses=""; for a in "$@"; do addresses="$addresses<Адрес>$a</Адрес>"; done
  cat <<XML
  <УдостоверяющийЦентр>
    <КраткоеНазвание>$short</КраткоеНазвание>
    <РеестровыйНомер>$number</РеестровыйНомер>
    <СтатусАккредитации><Статус>Действует</Статус></СтатусАккредитации>
    <ПрограммноАппаратныеКомплексы><ПрограммноАппаратныйКомплекс><КлючиУполномоченныхЛиц><Ключ>
      <ИдентификаторКлюча>$(ski $name)</ИдентификаторКлюча>
      <АдресаСписковОтзыва>$addresses</АдресаСписковОтзыва>
      <Сертификаты><ДанныеСертификата>
        <КомуВыдан>$(openssl x509 -in $name.pem -noout -subject -nameopt RFC2253 | sed 's/^subject=//')</КомуВыдан>
        <СерийныйНомер>$(openssl x509 -in $name.pem -noout -serial | cut -d= -f2)</СерийныйНомер>
        <Данные>$(openssl x509 -in $name.pem -outform DER | base64 -w0)</Данные>
      </ДанныеСертификата></Сертификаты>
    </Ключ></КлючиУполномоченныхЛиц></ПрограммноАппаратныйКомплекс></ПрограммноАппаратныеКомплексы>
  </УдостоверяющийЦентр>
XML
}
crl one "$dir/crl/one.crl"; crl two "$dir/crl/two.crl"
{
  echo '<?xml version="1.0" encoding="utf-8"?>'
  echo '<АккредитованныеУдостоверяющиеЦентры>'
  echo "  <Дата>$(date -u +%Y-%m-%dT%H:%M:%S)</Дата>"
  echo '  <Версия>2</Версия>'
  ca one "Test CA One" 1 "$url/crl/missing-one.crl" "$url/crl/one.crl"
  ca two "Test CA Two" 2 "$url/crl/missing-two.crl"
  echo '</АккредитованныеУдостоверяющиеЦентры>'
} > "$dir/TSLExt.1.0.xml"
cp one.pem two.pem "$dir/"
sed 's#<Version>1</Version>#<Version>2</Version>#' "$here/../../CryptoServer/src/Resources/CheckConfig.xml" > "$dir/CheckConfig.xml"
openssl x509 -in ds.pem -noout -serial | cut -d= -f2
