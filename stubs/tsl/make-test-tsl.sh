#!/bin/bash
# STAND-IN for the accredited-CA list (TSLExt.1.0.xml) and the CAs' CRL distribution points that DownloadPlugin
# (008) reads: makes two test CAs with openssl ("Test CA One", self-signed, and "Test CA Two", issued by it), their
# CRLs, a TSL naming both (version 2) with their certificates and CRL addresses under <url> (Test CA One lists a
# dead address before the working one; Test CA Two lists only a dead one), a CheckConfig.xml (version 2), and the
# signer certificate "Crypto+ Download Service" issued by the test PKI's CA (stubs/testpki) with its key in the
# current user's My store. Serve <dir> with `python3 -m http.server --bind 127.0.0.1 <port>` at <url>.
# Usage: make-test-tsl.sh <dir> <url>   (prints the signer certificate's serial number)
set -euo pipefail
dir="$1"; url="${2%/}"
here="$(cd "$(dirname "$0")" && pwd)"
pki="$dir/pki"
mkdir -p "$dir/crl" "$pki"
bash "$here/../testpki/make-test-pki.sh" "$pki" > /dev/null
cd "$pki"

if [ ! -f ds.pfx ]; then
  openssl req -new -newkey rsa:2048 -nodes -keyout ds.key -out ds.csr -subj "/C=RU/O=Test PKI/CN=Crypto\\+ Download Service" 2>/dev/null
  openssl ca -batch -config ca.cnf -cert ca.crt -keyfile ca.key -extensions user_ext -in ds.csr -out ds.pem \
    -startdate "$(date -u -d '-1 day' +%Y%m%d%H%M%SZ)" -notext 2>/dev/null
  openssl pkcs12 -export -in ds.pem -inkey ds.key -out ds.pfx -passout pass:test -name "Crypto+ Download Service" \
    -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
  for n in one two; do
    : > $n.index; echo 01 > $n.crlnumber
    sed -e "s/^database = .*/database = $n.index/" -e "s/^crlnumber = .*/crlnumber = $n.crlnumber/" ca.cnf > $n.cnf
  done
  openssl req -x509 -newkey rsa:2048 -nodes -keyout one.key -out one.pem -days 3650 -subj "/C=RU/O=Test PKI/CN=Test CA One" \
    -config one.cnf -extensions ca_ext 2>/dev/null
  openssl req -new -newkey rsa:2048 -nodes -keyout two.key -out two.csr -subj "/C=RU/O=Test PKI/CN=Test CA Two" 2>/dev/null
  openssl x509 -req -in two.csr -CA one.pem -CAkey one.key -set_serial 0x2002 -days 3650 -out two.pem \
    -extfile one.cnf -extensions ca_ext 2>/dev/null
fi
certmgr -add -c -p test My ds.pfx > /dev/null

crl() { # <ca> -> crl/<ca>.crl
  openssl ca -gencrl -config $1.cnf -cert $1.pem -keyfile $1.key -crlexts crl_ext -out $1.crl.pem 2>/dev/null
  openssl crl -in $1.crl.pem -outform DER -out "$dir/crl/$1.crl"
}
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
crl one; crl two
{
  echo '<?xml version="1.0" encoding="utf-8"?>'
  echo '<АккредитованныеУдостоверяющиеЦентры>'
  echo "  <Дата>$(date -u +%Y-%m-%dT%H:%M:%S)</Дата>"
  echo '  <Версия>2</Версия>'
  ca one "Test CA One" 1 "$url/crl/missing-one.crl" "$url/crl/one.crl"
  ca two "Test CA Two" 2 "$url/crl/missing-two.crl"
  echo '</АккредитованныеУдостоверяющиеЦентры>'
} > "$dir/TSLExt.1.0.xml"
sed 's#<Version>1</Version>#<Version>2</Version>#' "$here/../../007_CryptoServer/src/Resources/CheckConfig.xml" > "$dir/CheckConfig.xml"
openssl x509 -in ds.pem -noout -serial | cut -d= -f2
