#!/bin/bash
# Prepara la macchina (Mono, Xvfb, xdotool, CUPS con le stampanti PDF e Ufficio), poi:
#   bash scripts/servizio.sh prova   compila ed esegue i test
#   bash scripts/servizio.sh avvia   compila e avvia il servizio (finestre di dialogo sul display :99)
set -e
cd "$(dirname "$0")/.."

apt-get update
DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb xdotool cups printer-driver-cups-pdf poppler-utils tesseract-ocr

# CUPS senza systemd; i lavori stampati diventano PDF in $HOME/PDF
pgrep -x cupsd >/dev/null || /usr/sbin/cupsd
until lpstat -r 2>/dev/null | grep -q "is running"; do sleep 0.5; done
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd -E
lpstat -p Ufficio >/dev/null 2>&1 || lpadmin -p Ufficio -v cups-pdf:/ -m drv:///sample.drv/generic.ppd -D "Stampante ufficio" -E
lpadmin -d PDF

export DISPLAY=:99 MONO_IOMAP=all
xdotool getdisplaygeometry >/dev/null 2>&1 || { rm -f /tmp/.X99-lock; (Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 &); }
until xdotool getdisplaygeometry >/dev/null 2>&1; do sleep 0.2; done

case "$1" in
    prova) dotnet test tests ;;
    avvia) dotnet build src && exec mono src/bin/Debug/net48/NextHostSrv.exe ;;
    *) echo "uso: bash scripts/servizio.sh prova|avvia"; exit 2 ;;
esac
