#!/usr/bin/env bash
# Yerine geçen akıllı kart (stand-in): openssl ile bir "klasör kart" yapar.
# Kullanım: kart-yap.sh DIZIN KART PIN
#   DIZIN/ca.cer, DIZIN/ca.key : kartın sertifikasını veren CA (yoksa yapılır; doğrulama politikası ca.cer'e güvenir)
#   DIZIN/KART/atr             : kartın ATR'si (config/smartcard-config.xml'deki kart tipinin ATR'si)
#   DIZIN/KART/imza.cer        : nitelikli imza sertifikası (CN, TC no, e-posta, il, qcStatements)
#   DIZIN/KART/anahtar.pfx     : özel anahtar, parolası PIN
set -e
dizin=$1; kart=$2; pin=$3
mkdir -p "$dizin/$kart"
cd "$dizin"
if [ ! -f ca.cer ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 -subj "/CN=Deneme Kok Sertifika/C=TR" \
    -keyout ca.key -outform DER -out ca.cer 2>/dev/null
fi
cd "$kart"
echo 3BD518008131FE7D8073C82110F4 > atr
openssl req -new -newkey rsa:2048 -nodes -keyout anahtar.key -out istek.csr 2>/dev/null \
  -subj "/CN=Ali Veli/serialNumber=12345678950/emailAddress=ali.veli@ornek.test/L=ANKARA/C=TR"
printf 'keyUsage=critical,nonRepudiation\n1.3.6.1.5.5.7.1.3=DER:30:0A:30:08:06:06:04:00:8E:46:01:01\n' > ek.cnf
openssl x509 -req -sha256 -days 730 -in istek.csr -CA ../ca.cer -CAform DER -CAkey ../ca.key -set_serial 0x$(openssl rand -hex 8) \
  -extfile ek.cnf -out imza.pem 2>/dev/null
openssl x509 -in imza.pem -outform DER -out imza.cer
openssl pkcs12 -export -legacy -inkey anahtar.key -in imza.pem -passout "pass:$pin" -out anahtar.pfx
rm -f anahtar.key istek.csr ek.cnf imza.pem
