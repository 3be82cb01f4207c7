#!/bin/bash
# Loads sample directory content for SyncPlugin into the slapd of start-slapd.sh: a domain user
# (dc=corp,dc=local) named like the logged-on user, a test PKI (root CA, sub CA, CRL) under the
# certificate registry, and once the user is registered: plugin groups, per-user plugin settings and
# one task of each kind. Usage: sample-data.sh domain|directory PORT WORKDIR [USER]
# The root CA's entry is signed (GOST CMS) by "Crypto+ Download Service" of stubs/tsl/make-test-tsl.sh (run it first).
set -euo pipefail
what=$1; port=$2; work=$(mkdir -p "$3" && cd "$3" && pwd); user=${4:-$(id -un)}; pw=${LDAP_ADMIN_PW:-secret}
add() { ldapadd -x -c -H "ldap://127.0.0.1:$port" -D "cn=admin,$1" -w "$pw" >/dev/null || true; }
b64() { base64 -w0 "$1"; }
hexid() { openssl x509 -in "$1" -noout -ext "$2" | tail -1 | tr -d ' :' ; }
if [ "$what" = domain ]; then
  add "dc=corp,dc=local" <<LDIF
dn: uid=$user,ou=users,dc=corp,dc=local
objectClass: inetOrgPerson
objectClass: crpDomainUser
uid: $user
cn: Иванов Иван Иванович
sn: Иванов
givenName: Иван Иванович
displayName: Иванов И.И.
mail: $user@corp.local
company: ООО Ромашка
department: Отдел защиты информации
title: Инженер
l: Москва
st: Москва
postalCode: 101000
LDIF
  cd "$work"
  subj="/C=RU/ST=Москва/L=Москва/O=Test PKI"
  openssl req -x509 -newkey rsa:2048 -nodes -keyout root.key -out root.pem -days 3650 -subj "$subj/CN=Test Root CA" -utf8 \
    -addext "basicConstraints=critical,CA:true" -addext "subjectKeyIdentifier=hash" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -keyout sub.key -out sub.csr -subj "$subj/CN=Test Sub CA" -utf8 2>/dev/null
  printf 'basicConstraints=critical,CA:true\nsubjectKeyIdentifier=hash\nauthorityKeyIdentifier=keyid\nkeyUsage=keyCertSign,cRLSign\n' > ca.ext
  openssl x509 -req -in sub.csr -CA root.pem -CAkey root.key -CAcreateserial -out sub.pem -days 3650 -extfile ca.ext 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -keyout user.key -out user.csr -subj "$subj/CN=Иванов Иван Иванович" -utf8 2>/dev/null
  printf 'subjectKeyIdentifier=hash\nauthorityKeyIdentifier=keyid\n' > user.ext
  openssl x509 -req -in user.csr -CA sub.pem -CAkey sub.key -CAcreateserial -out user.pem -days 365 -extfile user.ext 2>/dev/null
  printf '' > index.txt; echo 01 > crlnumber
  printf '[ca]\ndefault_ca=c\n[c]\ndatabase=index.txt\ncrlnumber=crlnumber\ndefault_md=sha256\ndefault_crl_days=30\n' > crl.cnf
  openssl ca -gencrl -config crl.cnf -keyfile sub.key -cert sub.pem -out sub.crl 2>/dev/null
  for f in root sub user; do openssl x509 -in $f.pem -outform der -out $f.der; done
  openssl crl -in sub.crl -outform der -out sub.crl.der
  reg="l=Москва,st=Москва,c=RU,dc=TSL,dc=certificates,dc=cryptoplusstore"
  add "dc=cryptoplusstore" <<LDIF
dn: c=RU,dc=TSL,dc=certificates,dc=cryptoplusstore
objectClass: country
c: RU

dn: st=Москва,c=RU,dc=TSL,dc=certificates,dc=cryptoplusstore
objectClass: locality
st: Москва

dn: $reg
objectClass: locality
l: Москва

dn: cn=Test Root CA,$reg
objectClass: crpCertificate
o: Test PKI
ski: $(hexid root.pem subjectKeyIdentifier)
certBody: $(b64 root.der)
userCertificate;binary:< file://$work/root.der
signature: $(ds=$HOME/.crypto-de-tsl; openssl cms -sign -engine gost -binary -in root.der -signer $ds/ds.pem -inkey $ds/ds.key \
  -md md_gost12_256 -outform DER 2>/dev/null | base64 -w0)

dn: cn=Test Sub CA,$reg
objectClass: crpCertificate
o: Test PKI
ski: $(hexid sub.pem subjectKeyIdentifier)
certBody: $(b64 sub.der)
userCertificate;binary:< file://$work/sub.der

dn: cn=Test Sub CA CRL,$reg
objectClass: crpCertificate
o: Test PKI
aki: $(hexid sub.pem subjectKeyIdentifier)
crlBody: $(b64 sub.crl.der)
LDIF
  exit 0
fi
udn="uid=$user,dc=users and computers,dc=branedex"
reg="l=Москва,st=Москва,c=RU,dc=TSL,dc=certificates,dc=cryptoplusstore"
task() { printf 'dn: cn=%s,dc=tasks,dc=branedex\nobjectClass: crpTask\nobjectClass: %s\nmember: %s\nsyncEnabled: TRUE\npriority: 1\nmessage: %s\nmsgType: Information\n' "$1" "$2" "$udn" "$3"; }
add "dc=branedex" <<LDIF
dn: cn=plg_UpdatePlugin,dc=plugins,dc=branedex
objectClass: crpPlugin
cn: plg_UpdatePlugin
version: 0.0.0.1
member: $udn

dn: cn=plg_SyncPlugin,dc=plugins,dc=branedex
objectClass: crpPlugin
cn: plg_SyncPlugin
version: 0.0.0.1
member: $udn

dn: cn=UpdatePlugin,$udn
objectClass: crpSettings
objectClass: crpSettingsUpdatePlugin
cn: UpdatePlugin
Enabled: TRUE
syncEnabled: TRUE
showMessage: False

dn: cn=SyncPlugin,$udn
objectClass: crpSettings
objectClass: crpSettingsSyncPlugin
cn: SyncPlugin
Enabled: TRUE
syncEnabled: TRUE
logLevel: DEBUG

dn: cn=CryptoServer,$udn
objectClass: crpSettings
objectClass: crpSettingsCryptoServer
cn: CryptoServer
syncEnabled: TRUE
certRequestURL: http://127.0.0.1:8080/skzi/certrequest

$(task tsk_message crpTaskMessage "Сообщение администратора каталога")

$(task tsk_future crpTaskMessage "Задача, срок которой еще не наступил")
notBefore: 20990101000000Z

$(task tsk_diag crpTaskDiagPackage "Сбор диагностического пакета")
uploadPath: $work

$(task tsk_certinstall crpTaskCertInstall "Установка сертификата Test Sub CA")
logicalStore: 2
storeType: 1
setAsDefault: FALSE
refDN: cn=Test Sub CA,$reg

$(task tsk_rootinstall crpTaskCertInstall "Установка корневого сертификата Test Root CA")
logicalStore: 5
storeType: 1
setAsDefault: FALSE
refDN: cn=Test Root CA,$reg

$(task tsk_certrequest crpTaskCertRequest "Сформируйте запрос на сертификат")
url: http://127.0.0.1:8080/skzi/certrequest

$(task tsk_default crpTaskCertDefineDefault "Установка сертификата по умолчанию")
LDIF
