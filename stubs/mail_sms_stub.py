#!/usr/bin/env python3
"""Stand-in for the SendGrid and Twilio servers, which this machine can't reach.

The API reaches it as its HTTPS proxy (HTTPS_PROXY=http://127.0.0.1:PORT): it answers CONNECT for
api.sendgrid.com:443 and api.twilio.com:443 and ends TLS itself, with a certificate for both names
that it makes at start with openssl (the API trusts it through SSL_CERT_FILE). It accepts a mail
with its SendGrid key, and an SMS with its Twilio SID, token and sender number, and writes each to
its outbox, one JSON line a message.
"""
import argparse, base64, json, re, subprocess, uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
import ssl
from urllib.parse import parse_qs

parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
parser.add_argument('--port', type=int, default=8025)
parser.add_argument('--sendgrid-key', default='SG.stub-key')
parser.add_argument('--twilio-sid', default='ACstub')
parser.add_argument('--twilio-token', default='stub-token')
parser.add_argument('--twilio-number', default='+32400000001')
parser.add_argument('--outbox', default='stubs/outbox.jsonl')
parser.add_argument('--cert', default='stubs/cert.pem', help='the certificate it makes, for SSL_CERT_FILE')
settings = parser.parse_args()
HOSTS = ('api.sendgrid.com:443', 'api.twilio.com:443')


def keep(message):
    with open(settings.outbox, 'a') as outbox:
        outbox.write(json.dumps(message) + '\n')


class Api(BaseHTTPRequestHandler):
    """The two services, spoken to inside the TLS tunnel."""
    protocol_version = 'HTTP/1.1'

    def answer(self, status, body=None):
        data = b'' if body is None else json.dumps(body).encode()
        self.send_response(status)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get('Content-Length', 0)))
        auth = self.headers.get('Authorization', '')
        if self.path == '/v3/mail/send':
            return self.send_mail(auth, json.loads(body))
        account = re.fullmatch(r'/2010-04-01/Accounts/([^/]+)/Messages\.json', self.path)
        if account:
            return self.send_sms(auth, account.group(1), {k: v[0] for k, v in parse_qs(body.decode()).items()})
        self.answer(404, {'errors': [{'message': 'not found'}]})

    def send_mail(self, auth, mail):
        if auth != 'Bearer ' + settings.sendgrid_key:
            return self.answer(401, {'errors': [{'message': 'The provided authorization grant is invalid, expired, or revoked', 'field': None, 'help': None}]})
        personalizations = mail['personalizations']
        to = [address['email'] for personalization in personalizations for address in personalization['to']]
        subject = mail.get('subject') or personalizations[0].get('subject')
        text = next(content['value'] for content in mail['content'] if content['type'] == 'text/plain')
        keep({'service': 'sendgrid', 'from': mail['from']['email'], 'to': to, 'subject': subject, 'text': text})
        self.answer(202)

    def send_sms(self, auth, account, form):
        if account != settings.twilio_sid or auth != 'Basic ' + base64.b64encode(f'{settings.twilio_sid}:{settings.twilio_token}'.encode()).decode():
            return self.answer(401, {'code': 20003, 'message': 'Authenticate', 'status': 401})
        if form.get('From') != settings.twilio_number or not form.get('To'):
            return self.answer(400, {'code': 21212, 'message': f"The 'From' number {form.get('From')} is not a valid phone number for this account.", 'status': 400})
        message = {'sid': 'SM' + uuid.uuid4().hex, 'account_sid': account, 'to': form['To'], 'from': form['From'], 'body': form.get('Body', ''), 'status': 'queued'}
        keep({'service': 'twilio', 'from': message['from'], 'to': message['to'], 'text': message['body']})
        self.answer(201, message)


class Proxy(BaseHTTPRequestHandler):
    """The HTTPS proxy: a CONNECT to one of the two hosts gets a tunnel that this stub ends itself."""

    def do_CONNECT(self):
        if self.path not in HOSTS:
            return self.send_error(403, 'Only ' + ' and '.join(HOSTS))
        self.send_response(200)
        self.end_headers()
        self.close_connection = True
        with tls.wrap_socket(self.connection, server_side=True) as tunnel:
            Api(tunnel, self.client_address, self.server)


key = settings.cert + '.key'
subprocess.run(['openssl', 'req', '-x509', '-newkey', 'rsa:2048', '-nodes', '-days', '30', '-subj', '/CN=api.sendgrid.com',
                '-addext', 'subjectAltName=' + ','.join('DNS:' + host.split(':')[0] for host in HOSTS),
                '-keyout', key, '-out', settings.cert], check=True, capture_output=True)
tls = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
tls.load_cert_chain(settings.cert, key)
print(f'mail and SMS stub on 127.0.0.1:{settings.port}, outbox {settings.outbox}', flush=True)
ThreadingHTTPServer(('127.0.0.1', settings.port), Proxy).serve_forever()
