#!/bin/bash
# Test PKI for the online-services stand-in (stubs/online): in the folder of stubs/testpki/make-test-pki.sh, its CA
# issues the time-stamp authority's certificate (tsa.pem/tsa.key, critical EKU timeStamping), the OCSP responder's
# (responder.pem/responder.key, EKU OCSPSigning not critical: Mono's chain rejects a critical EKU; ocsp-nocheck) and two user certificates
# whose AIA names the OCSP stand-in at http://127.0.0.1:<port>/ocsp: "Test OCSP User CryptoDE" (ocsp.pfx, two OU in its name) and
# "Test Revoked User CryptoDE" (revoked.pfx, then revoked in the CA's database that the responder reads). Both go with
# their keys into the current user's My store (password "test"). For the qualified-signature check (SelreRa qualified/QualifiedChecker):
# "Test Qualified CA CryptoDE" (qca.crt, INN in its name, issued by the test CA; into the CA store with its CRL) and its GOST R 34.10-2012
# user "Test Qualified User CryptoDE" (qualified.cer: INN, issuerSignTool, a KC1 policy, key usage, AKI; into My, key kept in
# qualified.key). Prints their serial numbers.
# Usage: make-online-pki.sh <test PKI folder> <port>
set -euo pipefail
. "$(dirname "$0")/../testpki/rsa-key.sh"
cd "$1"; port="$2"
cat > online.cnf <<CNF
[tsa_ext]
basicConstraints = CA:false
keyUsage = critical, digitalSignature, nonRepudiation
extendedKeyUsage = critical, timeStamping
[responder_ext]
basicConstraints = CA:false
keyUsage = critical, digitalSignature, nonRepudiation
extendedKeyUsage = OCSPSigning
noCheck = ignored
[ocsp_user_ext]
basicConstraints = CA:false
keyUsage = critical, digitalSignature, nonRepudiation, keyEncipherment, dataEncipherment
extendedKeyUsage = emailProtection, clientAuth
subjectKeyIdentifier = hash
authorityKeyIdentifier = keyid
authorityInfoAccess = OCSP;URI:http://127.0.0.1:$port/ocsp
[qca]
database = qca.index
crlnumber = qca.crlnumber
default_md = sha256
default_crl_days = 365
[qca_ext]
basicConstraints = critical, CA:true
keyUsage = critical, keyCertSign, cRLSign
subjectKeyIdentifier = hash
authorityKeyIdentifier = keyid
[qualified_ext]
keyUsage = critical, digitalSignature, nonRepudiation, dataEncipherment
authorityKeyIdentifier = keyid
certificatePolicies = 1.2.643.100.113.1
1.2.643.100.112 = ASN1:SEQUENCE:sign_tool
[sign_tool]
csp = UTF8:Test CSP
ca = UTF8:Test CA software
csp_certificate = UTF8:Test CSP certificate
ca_certificate = UTF8:Test CA software certificate
[crl_ext]
authorityKeyIdentifier = keyid
CNF
issue() { # name subject extension
  if [ ! -f "$1.pem" ]; then
    rsa_key "$1.key"
    openssl req -new -key "$1.key" -out "$1.csr" -subj "$2" 2>/dev/null
    openssl ca -batch -config ca.cnf -cert ca.crt -keyfile ca.key -extfile online.cnf -extensions "$3" -in "$1.csr" \
      -out "$1.pem" -startdate "$(date -u -d '-1 day' +%Y%m%d%H%M%SZ)" -notext 2>/dev/null
    openssl pkcs12 -export -in "$1.pem" -inkey "$1.key" -out "$1.pfx" -passout pass:test -name "$2" \
      -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
  fi
}
issue tsa "/CN=Test TSA CryptoDE/O=Test PKI/C=RU" tsa_ext
issue responder "/CN=Test OCSP Responder CryptoDE/O=Test PKI/C=RU" responder_ext
issue ocsp "/CN=Test OCSP User CryptoDE/OU=Signing/OU=Sales/O=Test PKI/C=RU" ocsp_user_ext
issue revoked "/CN=Test Revoked User CryptoDE/O=Test PKI/C=RU" ocsp_user_ext
grep -q "^R.*CN=Test Revoked User" index.txt || openssl ca -config ca.cnf -cert ca.crt -keyfile ca.key -revoke revoked.pem 2>/dev/null
for name in ocsp revoked; do certmgr -add -c -p test My $name.pfx > /dev/null; done
if [ ! -f qualified.pem ]; then
  : > qca.index; echo 01 > qca.crlnumber
  openssl req -new -newkey rsa:2048 -nodes -keyout qca.key -out qca.csr -subj "/CN=Test Qualified CA CryptoDE/INN=007700000000/O=Test PKI/C=RU" 2>/dev/null
  openssl x509 -req -in qca.csr -CA ca.crt -CAkey ca.key -set_serial 0x2001 -days 3650 -out qca.crt -extfile online.cnf -extensions qca_ext 2>/dev/null
  openssl ca -gencrl -config online.cnf -name qca -cert qca.crt -keyfile qca.key -crlexts crl_ext -out qca.crl.pem 2>/dev/null
  openssl crl -in qca.crl.pem -outform DER -out qca.crl
  openssl genpkey -engine gost -algorithm gost2012_256 -pkeyopt paramset:A -out qualified.key 2>/dev/null
  openssl req -engine gost -new -key qualified.key -out qualified.csr -subj "/CN=Test Qualified User CryptoDE/INN=500100732259/C=RU" 2>/dev/null
  openssl x509 -engine gost -req -in qualified.csr -CA qca.crt -CAkey qca.key -set_serial 0x2002 -days 365 -out qualified.pem \
    -extfile online.cnf -extensions qualified_ext 2>/dev/null
  openssl x509 -in qualified.pem -outform DER -out qualified.cer
fi
certmgr -add -c CA qca.crt > /dev/null && certmgr -add -crl CA qca.crl > /dev/null && certmgr -add -c My qualified.cer > /dev/null
echo "ocsp=$(openssl x509 -in ocsp.pem -noout -serial | cut -d= -f2)"
echo "revoked=$(openssl x509 -in revoked.pem -noout -serial | cut -d= -f2)"
echo "qualified=$(openssl x509 -in qualified.pem -noout -serial | cut -d= -f2)"
