#!/usr/bin/env bash
# Makes the client's embedded resources for this build: the green and gray tray icons and the
# localhost PFX (intermediate CA, root CA, server certificate with its key) for the HTTPS server.
# The PFX password is the literal the client code passes to Import.
set -euo pipefail
cd "$(dirname "$0")"
t=$(mktemp -d); trap 'rm -rf "$t"' EXIT
openssl req -x509 -newkey rsa:2048 -nodes -days 7300 -keyout "$t/root.key" -out "$t/root.crt" \
  -subj "/DC=RU/DC=SYRIDEX/CN=CA SYRIDEX Enterprise Root" \
  -addext "basicConstraints=critical,CA:true" -addext "keyUsage=critical,keyCertSign,cRLSign"
openssl req -newkey rsa:2048 -nodes -keyout "$t/ca.key" -out "$t/ca.csr" \
  -subj "/DC=RU/DC=SYRIDEX/DC=1000/CN=CA SYRIDEX Enterprise Issuing SubCA 1000"
printf 'basicConstraints=critical,CA:true,pathlen:0\nkeyUsage=critical,keyCertSign,cRLSign\n' > "$t/ca.ext"
openssl x509 -req -in "$t/ca.csr" -CA "$t/root.crt" -CAkey "$t/root.key" -set_serial 0x1000 -days 7300 \
  -extfile "$t/ca.ext" -out "$t/ca.crt"
openssl req -newkey rsa:2048 -nodes -keyout "$t/srv.key" -out "$t/srv.csr" -subj "/CN=localhost"
printf 'basicConstraints=CA:false\nkeyUsage=critical,digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\nsubjectAltName=DNS:localhost,IP:127.0.0.1\n' > "$t/srv.ext"
openssl x509 -req -in "$t/srv.csr" -CA "$t/ca.crt" -CAkey "$t/ca.key" -set_serial 0x7E263A5C0001000000CD \
  -days 7300 -extfile "$t/srv.ext" -out "$t/srv.crt"
cat "$t/ca.crt" "$t/root.crt" > "$t/chain.crt"
openssl pkcs12 -export -legacy -inkey "$t/srv.key" -in "$t/srv.crt" -certfile "$t/chain.crt" \
  -name localhost -passout 'pass:<pfx-password>' -out localhost.pfx
# Tray icons: a filled circle, 16x16 and 32x32, 32-bit BMP entries.
python3 - <<'PY'
import struct
def ico(path, rgb):
    sizes, images = (16, 32), []
    for n in sizes:
        rows = b""
        for y in range(n - 1, -1, -1):
            for x in range(n):
                dx, dy = x - (n - 1) / 2, y - (n - 1) / 2
                inside = dx * dx + dy * dy <= (n / 2 - 0.5) ** 2
                rows += bytes((rgb[2], rgb[1], rgb[0], 255)) if inside else b"\0\0\0\0"
        mask = b"\0" * (((n + 31) // 32) * 4 * n)
        images.append(struct.pack("<IiiHHIIiiII", 40, n, 2 * n, 1, 32, 0, len(rows) + len(mask), 0, 0, 0, 0) + rows + mask)
    out, offset = struct.pack("<HHH", 0, 1, len(sizes)), 6 + 16 * len(sizes)
    for n, img in zip(sizes, images):
        out += struct.pack("<BBBBHHII", n, n, 0, 0, 1, 32, len(img), offset)
        offset += len(img)
    open(path, "wb").write(out + b"".join(images))
ico("green.ico", (40, 170, 60))
ico("gray.ico", (140, 140, 140))
PY
