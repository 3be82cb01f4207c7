#!/bin/bash
# Test PKI for the online-services stand-in (stubs/online): in the folder of stubs/testpki/make-test-pki.sh, its CA
# issues the time-stamp authority's certificate (tsa.pem/tsa.key, critical EKU timeStamping), the OCSP responder's
# (responder.pem/responder.key, EKU OCSPSigning not critical: Mono's chain rejects a critical EKU; ocsp-nocheck) and two user certificates
# whose AIA names the OCSP stand-in at http://127.0.0.1:<port>/ocsp: "Test OCSP User CryptoDE" (ocsp.pfx) and
# "Test Revoked User CryptoDE" (revoked.pfx, then revoked in the CA's database that the responder reads). Both go with
# their keys into the current user's My store (password "test"). Prints their serial numbers.
# Usage: make-online-pki.sh <test PKI folder> <port>
set -euo pipefail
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
CNF
issue() { # name subject extension
  if [ ! -f "$1.pem" ]; then
    openssl req -new -newkey rsa:2048 -nodes -keyout "$1.key" -out "$1.csr" -subj "$2" 2>/dev/null
    openssl ca -batch -config ca.cnf -cert ca.crt -keyfile ca.key -extfile online.cnf -extensions "$3" -in "$1.csr" \
      -out "$1.pem" -startdate "$(date -u -d '-1 day' +%Y%m%d%H%M%SZ)" -notext 2>/dev/null
    openssl pkcs12 -export -in "$1.pem" -inkey "$1.key" -out "$1.pfx" -passout pass:test -name "$2" \
      -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
  fi
}
issue tsa "/CN=Test TSA CryptoDE/O=Test PKI/C=RU" tsa_ext
issue responder "/CN=Test OCSP Responder CryptoDE/O=Test PKI/C=RU" responder_ext
issue ocsp "/CN=Test OCSP User CryptoDE/O=Test PKI/C=RU" ocsp_user_ext
issue revoked "/CN=Test Revoked User CryptoDE/O=Test PKI/C=RU" ocsp_user_ext
grep -q "^R.*CN=Test Revoked User" index.txt || openssl ca -config ca.cnf -cert ca.crt -keyfile ca.key -revoke revoked.pem 2>/dev/null
for name in ocsp revoked; do certmgr -add -c -p test My $name.pfx > /dev/null; done
echo "ocsp=$(openssl x509 -in ocsp.pem -noout -serial | cut -d= -f2)"
echo "revoked=$(openssl x509 -in revoked.pem -noout -serial | cut -d= -f2)"
