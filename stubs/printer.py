#!/usr/bin/env python3
"""Stand-in for a network printer: takes RAW jobs on TCP 9100 and LPD jobs on TCP 515 (RFC 1179:
'receive a printer job' with its control and data files, each step acknowledged with a 0 byte) and
stores each job in the jobs folder ($RENSALIN_PRINTER_JOBS, else $RENSALIN_STUBS_STATE/printer):
  jobNNNN.raw                              the bytes of a RAW connection
  jobNNNN-QUEUE.lpd and jobNNNN-QUEUE.lpd.ctl   an LPD job: its data file(s) and its control file
Files appear complete (written under a temporary name, then renamed).
Usage: printer.py ADDRESS [RAW_PORT LPD_PORT]"""
import itertools, os, re, socketserver, sys, threading

JOBS = os.environ.get('RENSALIN_PRINTER_JOBS') or os.path.join(os.environ.get('RENSALIN_STUBS_STATE', '.'), 'printer')
_lock, _seq = threading.Lock(), itertools.count(1)


def store(ext, files):
    """files: [(suffix, bytes)]; returns the job's base name."""
    with _lock:
        while True:
            base = os.path.join(JOBS, 'job%04d' % next(_seq))
            if not any(f.startswith(os.path.basename(base)) for f in os.listdir(JOBS)):
                break
    for suffix, data in files:
        tmp = os.path.join(JOBS, '.tmp-' + os.path.basename(base) + ext + suffix)
        with open(tmp, 'wb') as f:
            f.write(data)
        os.replace(tmp, base + ext + suffix)
    print('stored %s%s (%s)' % (base, ext, ', '.join('%s%d bytes' % (s and s + ' ', len(d)) for s, d in files)), flush=True)


class Raw(socketserver.StreamRequestHandler):
    def handle(self):
        data = self.rfile.read()
        if data:
            store('.raw', [('', data)])


class Lpd(socketserver.StreamRequestHandler):
    def handle(self):
        line = self.rfile.readline()
        if line[:1] != b'\x02':  # only 'receive a printer job'; other commands get an empty answer
            return
        queue, control, data = line[1:].strip(), b'', b''
        self.wfile.write(b'\0')
        while True:
            sub = self.rfile.readline()
            if sub[:1] not in (b'\x02', b'\x03'):  # end of job (or abort)
                break
            self.wfile.write(b'\0')
            count = int(sub[1:].split()[0])
            part = self.rfile.read(count)
            self.rfile.read(1)  # the terminating 0 byte
            self.wfile.write(b'\0')
            if sub[:1] == b'\x02':
                control = part
            else:
                data += part
        if control or data:
            store('-%s.lpd' % re.sub(r'[^\w.-]', '_', queue.decode('latin-1')), [('', data), ('.ctl', control)])


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = daemon_threads = True


def main():
    os.makedirs(JOBS, exist_ok=True)
    addr = sys.argv[1]
    ports = [int(p) for p in sys.argv[2:4]] or [9100, 515]
    servers = [Server((addr, port), h) for port, h in zip(ports, (Raw, Lpd))]
    for s in servers[1:]:
        threading.Thread(target=s.serve_forever, daemon=True).start()
    print('ready: printer on %s (RAW %d, LPD %d), jobs in %s' % (addr, ports[0], ports[1], JOBS), flush=True)
    servers[0].serve_forever()


if __name__ == '__main__':
    main()
