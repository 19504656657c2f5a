#!/usr/bin/env bash
# Builds the card reader and card-cipher stand-ins into the folder given (the test assembly's),
# under the exact names the DllImports use. Mwic_32.dll is a hard link to Libraries\Mwic_32.dll so
# that both names load the one library and its one card.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
out=$1
cd "$out"
gcc -shared -fPIC -O2 -DPREFIX=dc_ -DWITH_BEEP -o 'Libraries\dcrf32.dll' "$here/mifare.c"
gcc -shared -fPIC -O2 -DPREFIX=rf_ -o 'Libraries\mwrf32.dll' "$here/mifare.c"
gcc -shared -fPIC -O2 -o 'Libraries\Mwic_32.dll' "$here/mwic_32.c"
ln -f 'Libraries\Mwic_32.dll' Mwic_32.dll
gcc -shared -fPIC -O2 -o issnetcy.dll "$here/issnetcy.c"
