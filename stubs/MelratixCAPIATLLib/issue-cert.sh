#!/usr/bin/env bash
# Stand-in helper for tests and tries: issues a self-signed certificate for a customer ID into
# the folder the certificate stand-in reads (a PKCS#12 file with its private key, no password).
#   bash issue-cert.sh ID NOT_BEFORE NOT_AFTER [FOLDER]     dates as yyyyMMdd, e.g. 20260101
# FOLDER defaults to $MELRATIX_CERT_DIR, else ~/.melratix/certs.
set -eu
id=$1; from=$2; to=$3
dir=${4:-${MELRATIX_CERT_DIR:-$HOME/.melratix/certs}}
mkdir -p "$dir"
work=$(mktemp -d); trap 'rm -rf "$work"' EXIT
cd "$work"
touch index.txt; openssl rand -hex 8 > serial
printf '[ca]\ndefault_ca=c\n[c]\ndatabase=index.txt\nnew_certs_dir=.\nserial=serial\ndefault_md=sha256\npolicy=p\nunique_subject=no\n[p]\ncommonName=supplied\norganizationalUnitName=supplied\n' > ca.cnf
openssl req -new -newkey rsa:2048 -nodes -keyout key.pem -subj "/OU=MELRATIX/CN=$id" -out req.csr 2>/dev/null
openssl ca -batch -config ca.cnf -selfsign -keyfile key.pem -in req.csr -startdate "${from}000000Z" -enddate "${to}000000Z" -out cert.pem 2>/dev/null
openssl pkcs12 -export -in cert.pem -inkey key.pem -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -out "$dir/$id.p12"
echo "$dir/$id.p12"
