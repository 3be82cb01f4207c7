#!/bin/bash
# Test PKI stand-in (replaces the certificates a real user gets from an accredited CA and a CSP's store):
# makes a test CA with its CRL, a user certificate with its RSA key and a GOST user certificate (openssl), and puts them into Mono's
# certificate stores of the current user: CA -> Trust (Root) and new-certs, CRL -> CA, user certificate + key -> My
# (certmgr -add -c of the PKCS#12, password "test", keeps the key with the certificate). Re-running reuses the files in the output folder,
# and My keeps one test user certificate. Usage: make-test-pki.sh [output folder]
set -euo pipefail
. "$(dirname "$0")/rsa-key.sh"
dir="${1:-$HOME/.crypto-de-testpki}"
mkdir -p "$dir" && cd "$dir"

if [ ! -f user.pfx ]; then
  cat > ca.cnf <<'CNF'
[ca]
default_ca = test_ca
[test_ca]
dir = .
database = index.txt
new_certs_dir = .
serial = serial
crlnumber = crlnumber
default_md = sha256
default_days = 365
default_crl_days = 365
policy = any
copy_extensions = none
unique_subject = no
[any]
commonName = supplied
organizationalUnitName = optional
[ca_ext]
basicConstraints = critical, CA:true
keyUsage = critical, keyCertSign, cRLSign
subjectKeyIdentifier = hash
[user_ext]
basicConstraints = CA:false
keyUsage = critical, digitalSignature, nonRepudiation, keyEncipherment, dataEncipherment
extendedKeyUsage = emailProtection, clientAuth
subjectKeyIdentifier = hash
authorityKeyIdentifier = keyid
[crl_ext]
authorityKeyIdentifier = keyid
CNF
  : > index.txt; echo 1000 > serial; echo 01 > crlnumber
  openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.crt -days 3650 -sha256 \
    -subj "/CN=Test CA CryptoDE/O=Test PKI/C=RU" -config ca.cnf -extensions ca_ext 2>/dev/null
  rsa_key user.key
  openssl req -new -key user.key -out user.csr \
    -subj "/CN=Test User CryptoDE/O=Test PKI/C=RU" 2>/dev/null
  openssl ca -batch -config ca.cnf -cert ca.crt -keyfile ca.key -extensions user_ext -in user.csr -out user.pem \
    -startdate "$(date -u -d '-1 day' +%Y%m%d%H%M%SZ)" -notext 2>/dev/null
  openssl ca -gencrl -config ca.cnf -cert ca.crt -keyfile ca.key -crlexts crl_ext -out ca.crl.pem 2>/dev/null
  openssl crl -in ca.crl.pem -outform DER -out ca.crl
  openssl x509 -in user.pem -outform DER -out user.cer
  openssl pkcs12 -export -in user.pem -inkey user.key -out user.pfx -passout pass:test -name "Test User CryptoDE" \
    -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
fi
# a GOST R 34.10-2012 user certificate without a usable key (the choice of certificate lists GOST ones only);
# made when openssl has the gost engine (Debian libengine-gost-openssl)
if [ ! -f gost.cer ] && openssl engine gost > /dev/null 2>&1; then
  openssl genpkey -engine gost -algorithm gost2012_256 -pkeyopt paramset:A -out gost.key 2>/dev/null
  openssl req -engine gost -new -key gost.key -out gost.csr -subj "/CN=Test GOST User CryptoDE/O=Test PKI/C=RU" 2>/dev/null
  openssl ca -engine gost -batch -config ca.cnf -cert ca.crt -keyfile ca.key -extensions user_ext -in gost.csr \
    -out gost.pem -startdate "$(date -u -d '-1 day' +%Y%m%d%H%M%SZ)" -notext 2>/dev/null
  openssl x509 -in gost.pem -outform DER -out gost.cer
fi

# drop the test user certificates of earlier runs (other output folders), so My holds one test user
certmgr -list -c My | awk '/Subject Name:/ { s = $0 } /Unique Hash:/ && s ~ /Test (GOST )?User CryptoDE/ { print $3 }' |
  while read -r hash; do certmgr -del -c My "$hash" > /dev/null; done
certmgr -add -c Trust ca.crt > /dev/null
cert-sync --user ca.crt > /dev/null    # X509Certificate2.Verify() trusts the roots of this store (new-certs)
certmgr -add -crl CA ca.crl > /dev/null
certmgr -add -c -p test My user.pfx > /dev/null
if [ -f gost.cer ]; then certmgr -add -c My gost.cer > /dev/null; fi
echo "serial=$(openssl x509 -in user.pem -noout -serial | cut -d= -f2)"
if [ -f gost.pem ]; then echo "gost=$(openssl x509 -in gost.pem -noout -serial | cut -d= -f2)"; fi
echo "dir=$dir"
