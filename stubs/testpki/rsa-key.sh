# Sourced by make-test-pki.sh and stubs/online/make-online-pki.sh
# An RSA key whose private exponent has the modulus' full length and each CRT part half of it: Mono's store (certmgr -add -c -p)
# keeps no shorter one
rsa_key() { # <file>
  until openssl genpkey -algorithm RSA -pkeyopt rsa_keygen_bits:2048 -out "$1" 2>/dev/null && [ "$(openssl rsa -in "$1" -noout -text |
    awk '/^[a-zA-Z]/ { f = $1; next } { v[f] = v[f] $0 } END { for (f in v) { gsub(/[ :]/, "", v[f]); sub(/^00/, "", v[f]) }
      ok = length(v["privateExponent:"]) == 512; split("prime1: prime2: exponent1: exponent2: coefficient:", crt, " ")
      for (i in crt) ok = ok && length(v[crt[i]]) == 256; print ok }')" = 1 ]; do :; done
}
