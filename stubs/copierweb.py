#!/usr/bin/env python3
"""Stand-in for the web pages of a Canon and a Samsung copier (HTTP): Canon's counter pages
/rps/dcounter.cgi and /dcounter.cgi, its status page /cadinf1.cgi (GET) and the lock form (POST
/cadinf1.cgi: LuiMode2 0 = enable / 1 = lock, AdMes1..4 panel lines); Samsung's
/sws/app/information/counters/counters.json and /sws.application/information/countersView.sws.
Nothing is canned: the pages are built from the state in $RENSALIN_STUBS_STATE, which a test may change:
  canon/<id>, canon/lock (1 enabled / 3 locked), canon/mes1..mes4   shared with the SNMP agent (snmp_pass.py)
  samsung/<KEY>   the value of each counters.json key (numbers, true/false, or a "quoted" text)
Usage: copierweb.py ADDRESS [PORT]"""
import html, os, sys, uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, urlsplit

S = os.environ.get('RENSALIN_STUBS_STATE', '.')
L, B, C, D, F, SEND = 'GXI_LARGE_BILLING_', 'GXI_BILLING_', '_COPY_CNT', 'GXI_BILLING_DUPLEX_', '_FAX_CNT', 'GXI_BILLING_SEND_TO_'
SAMSUNG = [('GXI_SYS_MODEL_NAME', '"Test MFP 123"'), ('GXI_SYS_SERIAL_NUMBER', '"RS7654321"'),
           ('GXI_SUPPORT_COPY', 'true'), ('GXI_SUPPORT_COLOR', 'true'), ('GXI_INSTALL_OPTION_DUPLEX', 'true'),
           ('GXI_INSTALL_OPTION_FAX', 'true'), ('GXI_LARGE_BILLING_CNT_SUPPORT', 'true'),
           (B + 'SIMPLEX_BW' + C, 110), (B + 'SIMPLEX_COLOR' + C, 30), (D + 'BW' + C, 20), (D + 'COLOR' + C, 0),
           (B + 'SIMPLEX_BW_PRINT_CNT', 40), (B + 'SIMPLEX_COLOR_PRINT_CNT', 12), (D + 'BW_PRINT_CNT', 8),
           (D + 'COLOR_PRINT_CNT', 0), (B + 'SIMPLEX_BW' + F, 3), (B + 'SIMPLEX_COLOR' + F, 0), (D + 'BW' + F, 0),
           (D + 'COLOR' + F, 0), (L + 'SIMPLEX_BW' + C, 5), (L + 'SIMPLEX_COLOR' + C, 2), (L + 'DUPLEX_BW' + C, 0),
           (L + 'DUPLEX_COLOR' + C, 0), (L + 'SIMPLEX_BW_PRINT_CNT', 4), (L + 'SIMPLEX_COLOR_PRINT_CNT', 1),
           (L + 'DUPLEX_BW_PRINT_CNT', 0), (L + 'DUPLEX_COLOR_PRINT_CNT', 0), (L + 'SIMPLEX_BW' + F, 0),
           (L + 'SIMPLEX_COLOR' + F, 0), (L + 'DUPLEX_BW' + F, 0), (L + 'DUPLEX_COLOR' + F, 0),
           (SEND + 'EMAIL_CNT', 4), (SEND + 'SMB_CNT', 2), (SEND + 'FTP_CNT', 0), (SEND + 'USB_CNT', 1),
           (SEND + 'PC_CNT', 0), (SEND + 'OTHERS_CNT', 0), (SEND + 'OTHERS_CNT_SUPPORT', 'false'),
           ('GXI_BILLING_EMBEDDED_FAX_IMAGES_SENT', 6)]
INFO = '/cadinf1.cgi?Flag=Init_Data&FuncTypeFlag=DspInf_Page&PageFlag=c_a_inf1.tpl'


def path(*p):
    return os.path.join(S, *p)


def read(p, default=''):
    try:
        with open(p, encoding='latin-1') as f:
            return f.read().strip()
    except OSError:
        return default


def write(p, text):
    with open(p + '.tmp', 'w', encoding='latin-1') as f:
        f.write(text + '\n')
    os.replace(p + '.tmp', p)


def samsung():
    """The Samsung keys in their seed order, keys added by a test after them."""
    keys = [k for k, v in SAMSUNG]
    files = sorted(os.listdir(path('samsung'))) if os.path.isdir(path('samsung')) else []
    return [(k, read(path('samsung', k), '0')) for k in keys + [f for f in files if f not in keys and '.' not in f]]


def num(vals, *keys):
    return sum(int(vals.get(k, '0')) if vals.get(k, '0').lstrip('-').isdigit() else 0 for k in keys)


def counters_view():
    """countersView.sws in the layout with 4 total, 4 large, 2 fax rows: cells print, copy."""
    v = dict(samsung())
    def rows(name, cells):
        return ''.join("<tr id='swstable_counter%sList_expandTR_%d'><td>%s</td><td>%d</td><td>%d</td></tr>\n"
                       % (name, i, label, a, b) for i, (label, a, b) in enumerate(cells))
    def table(pre, fax):
        bw = (num(v, *[pre + s + '_BW_PRINT_CNT' for s in ('SIMPLEX', 'DUPLEX')] + ([pre + s + '_BW' + F for s in ('SIMPLEX', 'DUPLEX')])),
              num(v, *[pre + s + '_BW' + C for s in ('SIMPLEX', 'DUPLEX')]))
        cl = (num(v, *[pre + s + '_COLOR_PRINT_CNT' for s in ('SIMPLEX', 'DUPLEX')] + ([pre + s + '_COLOR' + F for s in ('SIMPLEX', 'DUPLEX')])),
              num(v, *[pre + s + '_COLOR' + C for s in ('SIMPLEX', 'DUPLEX')]))
        tot = (bw[0] + cl[0], bw[1] + cl[1])
        return [('Black', ) + bw, ('Color', ) + cl, ('Total', ) + tot, ('Sum', tot[0] + tot[1], 0)]
    scans = num(v, *[SEND + k for k in ('EMAIL_CNT', 'SMB_CNT', 'FTP_CNT', 'USB_CNT', 'PC_CNT', 'OTHERS_CNT')])
    return ("<html><body><h1>Usage Counters</h1>\n<table id='swstable_counterTotalList'>\n" + rows('Total', table(B, F))
            + "</table>\n<table id='swstable_counterLargeList'>\n" + rows('Large', table(L, F))
            + "</table>\n<table id='swstable_counterFaxList'>\n"
            + rows('Fax', [('Sent', num(v, 'GXI_BILLING_EMBEDDED_FAX_IMAGES_SENT'), scans), ('Received', 0, 0)])
            + "</table>\n<table id='swstable_counterSendList'>\n</table>\n</body></html>\n")


def canon_status():
    lines = ['<html><head><title>Device Information</title></head><body>',
             '<a href="%s">Device Information</a>' % INFO,
             '<form method="post" action="/cadinf1.cgi">']
    lock = read(path('canon', 'lock'), '1')
    for v in ('0', '1'):
        lines.append('<input type="radio" name="LuiMode2" value="%s"%s>' % (v, ' checked' if (v == '1') == (lock == '3') else ''))
    for n in range(1, 5):
        lines.append('<input type="text" name="AdMes%d" value="%s">' % (n, html.escape(read(path('canon', 'mes%d' % n)))))
    return '\n'.join(lines + ['</form></body></html>', ''])


class Handler(BaseHTTPRequestHandler):
    def reply(self, body, ctype='text/html', code=200, cookie=False):
        data = body.encode('latin-1', 'replace')
        self.send_response(code)
        self.send_header('Content-Type', ctype)
        self.send_header('Content-Length', str(len(data)))
        if cookie:
            self.send_header('Set-Cookie', 'sessionid=%s; path=/' % uuid.uuid4().hex)
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        p = urlsplit(self.path).path
        if p in ('/rps/dcounter.cgi', '/dcounter.cgi'):
            ids = sorted(int(f) for f in os.listdir(path('canon')) if f.isdigit()) if os.path.isdir(path('canon')) else []
            self.reply('<html><head><title>Counter</title></head><body><script type="text/javascript">\n'
                       + ''.join('write_value(%d,%s);\n' % (i, read(path('canon', str(i)), '0')) for i in ids)
                       + '</script></body></html>\n')
        elif p == '/cadinf1.cgi':
            self.reply(canon_status())
        elif p == '/sws/app/information/counters/counters.json':
            self.reply('{\n' + ''.join('%s: %s,\n' % kv for kv in samsung()) + 'END: 0\n}\n', 'application/json')
        elif p == '/sws.application/information/countersView.sws':
            self.reply(counters_view())
        elif p == '/':
            self.reply('<html><body><a href="%s">Device Information</a></body></html>\n' % INFO, cookie=True)
        else:
            self.reply('<html><body>Not Found</body></html>\n', code=404)

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get('Content-Length') or 0)).decode('latin-1')
        if urlsplit(self.path).path != '/cadinf1.cgi':
            return self.reply('<html><body>Not Found</body></html>\n', code=404)
        form = dict(parse_qsl(body, keep_blank_values=True))
        os.makedirs(path('canon'), exist_ok=True)
        if form.get('LuiMode2') in ('0', '1'):
            write(path('canon', 'lock'), '1' if form['LuiMode2'] == '0' else '3')
        for n in range(1, 5):
            if 'AdMes%d' % n in form:
                write(path('canon', 'mes%d' % n), form['AdMes%d' % n])
        self.reply(canon_status())

    def log_message(self, fmt, *args):
        sys.stdout.write('%s %s\n' % (self.address_string(), fmt % args))
        sys.stdout.flush()


def main():
    os.makedirs(path('samsung'), exist_ok=True)
    for k, v in SAMSUNG:
        if not os.path.exists(path('samsung', k)):
            write(path('samsung', k), str(v))
    srv = ThreadingHTTPServer((sys.argv[1], int(sys.argv[2]) if len(sys.argv) > 2 else 80), Handler)
    print('ready: copier web pages on %s:%d' % srv.server_address, flush=True)
    srv.serve_forever()


if __name__ == '__main__':
    main()
