#!/usr/bin/env bash
# Starts the stand-ins (licence server, image CDN, Windows host on PATH) and then the program with
# stubs/appsettings.json. The stand-ins stop when the program exits.
set -euo pipefail
HERE="$(cd "$(dirname "$0")" && pwd)"
ROOT="$(dirname "$HERE")"
RUN="${WINFLOW_RUN_DIR:-$HOME/.local/state/winflow}"
mkdir -p "$RUN"

# A certificate for the CDN stand-in, made at every start and trusted by the program only.
openssl req -x509 -newkey rsa:2048 -nodes -days 7 -subj "/CN=127.0.0.1" \
  -addext "subjectAltName=IP:127.0.0.1,DNS:localhost" \
  -keyout "$RUN/cdn.key" -out "$RUN/cdn.crt" 2>/dev/null
cat /etc/ssl/certs/ca-certificates.crt "$RUN/cdn.crt" > "$RUN/trust.pem" 2>/dev/null || cp "$RUN/cdn.crt" "$RUN/trust.pem"

python3 "$HERE/licence-server/server.py" 8471 & LICENCE=$!
python3 "$HERE/cdn/server.py" 8443 "$RUN/cdn.crt" "$RUN/cdn.key" & CDN=$!
trap 'kill $LICENCE $CDN 2>/dev/null || true' EXIT
sleep 1

dotnet build "$ROOT/WinOptimizer/WinFlow.csproj" -v q -nologo >/dev/null
PATH="$HERE/windows:$PATH" \
SSL_CERT_FILE="$RUN/trust.pem" \
WINOPTIMIZER_SETTINGS="$HERE/appsettings.json" \
  dotnet run --no-build --project "$ROOT/WinOptimizer/WinFlow.csproj" -- "$@"
