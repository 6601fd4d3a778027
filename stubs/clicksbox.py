#!/usr/bin/env python3
"""Stand-in for a ClicksBox card terminal (UDP port 60970) and, started with site code 999, for the
licence dongle. It answers the 32-byte READ/WRIT packets that udpBuffer builds, plain or encrypted
with the site code and its own address: the setup chain of Device (site code 00/07, base group
computer address 00/06, name 00/01, MAC 00/02, software version 00/03, protocol version 00/04,
authentication 00/05, prices 02/01..02/10) and the card commands of udpCommunication (GetCardInfo
E0/01, Set/Sub/AddCardValue E0/21-23, ReturnCard E0/41, GetCardErrorInfo E0/0F).
State, in $RENSALIN_STUBS_STATE/clicksbox-ADDRESS/ (a test may change it):
  card    the inserted card, "TYPE NO VALUE [SITECODE]" (card types of udpCommunication, e.g.
          1 = G- money; VALUE in EUR for money cards, else points); empty: no card; a card of another
          site code reads as none (error 3). Seeded with "1 4711 20.000"; a change is written back.
  error   the last card error, "CODE [CARDNO [DEVNO]]" (as GetCardErrorInfo reads it); empty: none
  prices  the 16 prices (G1C1 .. G4C4) as whole numbers
The authentication answer is of protocol 2 (--proto 1: protocol 1); the dongle marks it 1, as its checks
(Licence.cs, DongleLicense.cs) want, with the layout of protocol 2 that carries its MAC.
Usage: clicksbox.py ADDRESS [--bind ADDR] [--site-code N (4711)] [--devno N (3)] [--mac HEX12] [--proto 1|2]
                    [--name NAME (ClicksBox)]"""
import argparse, os, random, socket
from decimal import Decimal

p = argparse.ArgumentParser()
p.add_argument('addr')
p.add_argument('--bind')
p.add_argument('--site-code', type=int, default=4711)
p.add_argument('--devno', type=int, default=3)
p.add_argument('--mac', default='0050C2000003')
p.add_argument('--proto', type=int, default=2)
p.add_argument('--name', default='ClicksBox')
A = p.parse_args()
SC, IP3, DONGLE = A.site_code, int(A.addr.split('.')[3]), A.site_code == 999
DIR = os.path.join(os.environ.get('RENSALIN_STUBS_STATE', '.'), 'clicksbox-' + A.addr)
ADD1, ADD2 = (0x3C + (SC & 255)) & 255, (0x63 + (SC >> 8)) & 255
MONEY = (1, 11)  # G- and G+ carry value x 1000
TYPEID = dict(zip(range(1, 21), 'S- S+ SP SM M0 M1 M2 M7 M8 MP SC SK M6 MT OK ID F- F+ PP PG'.split()))


def xor(b):
    r = 0
    for c in b:
        r ^= c
    return r


def encode(p):
    cs = sum(p[7:31])
    p[2], p[3] = cs & 255, cs >> 8 & 255
    r = (random.randrange(256) % 254 + 0xA6) & 255
    last = (IP3 + r) & 255
    for b in range(7, 31):
        k, m = (ADD1, 0xAA) if b & 1 else (ADD2, 0x55)
        p[b] = last = ((((p[b] ^ m) + k) + last) & 255) ^ r
    p[31] = ((r ^ 0xA5) + xor(p[:31])) & 255


def decode(p):
    """Decrypts p in place; returns False if it was plain, True if encrypted; raises on a bad sum."""
    x = xor(p[:31])
    if p[31] == x:
        return False
    r = ((p[31] - x) & 255) ^ 0xA5
    for b in range(30, 7, -1):
        k, m = (ADD1, 0xAA) if b & 1 else (ADD2, 0x55)
        p[b] = (((p[b] ^ r) - p[b - 1] - k) & 255) ^ m
    p[7] = (((p[7] ^ r) - IP3 - r - ADD1) & 255) ^ 0xAA
    if sum(p[7:31]) & 0xFFFF != p[2] | p[3] << 8:
        raise ValueError('checksum (other site code?)')
    return True


def rd(name):
    try:
        with open(os.path.join(DIR, name)) as f:
            return f.read().split()
    except OSError:
        return []


def wr(name, text):
    path = os.path.join(DIR, name)
    with open(path + '.tmp', 'w') as f:
        f.write(text + '\n')
    os.replace(path + '.tmp', path)


def le(v, n):
    return bytes((v >> 8 * i) & 255 for i in range(n))


def card():
    f = rd('card')
    if len(f) < 3:
        return None
    t, no, v = int(f[0]), int(f[1]), Decimal(f[2].replace(',', '.'))
    sc = int(f[3]) if len(f) > 3 else SC
    raw = int(v * 1000) if t in MONEY else int(v)
    b = bytes([t, no & 255, no >> 8 & 255, sc & 255, (sc >> 8 & 0x3F) | (no >> 16 & 3) << 6]) \
        if t != 16 else bytes([t | 0x20]) + le(no, 4)
    return dict(t=t, no=no, sc=sc, raw=raw, bin=b, rest=f[3:])


def card_no(b):
    return b[1] | b[2] << 8 | (b[4] & 0xC0) << 10 if b[0] >> 5 == 0 else int.from_bytes(b[1:5], 'little')


def error(code, no=0):
    wr('error', '%d %d %d' % (code, no, A.devno))


def change(c, d):
    k = card()
    if k is None or bytes(d[:5]) != k['bin'] or k['sc'] != SC:
        error(1 if k is None or bytes(d[:5]) != k['bin'] else 3, card_no(d[:5]))
        return b'ERROR'
    v = d[5] | d[6] << 8 | d[7] << 16
    new = v if c == 0x21 else k['raw'] - v if c == 0x22 else k['raw'] + v
    if not 0 <= new <= 0xFFFFFF:
        return b'ERROR'
    val = Decimal(new) / 1000 if k['t'] in MONEY else new
    wr('card', ' '.join([str(k['t']), str(k['no']), str(val)] + k['rest']))
    wr('error', '')
    return k['bin'] + le(new, 3)


def auth(d):
    R = d[1:24]
    swap = lambda x: ((x << 4) | (x >> 4)) & 255
    proto1 = A.proto == 1 and not DONGLE
    V = [2, A.proto] + list(bytes.fromhex(A.mac)) + list(le(A.devno, 2))
    out = [1 if DONGLE else A.proto]
    for i in range(1, 24):
        out.append(swap(R[i - 1] ^ 0x5A) if proto1 or i <= 13 else (V[i - 14] + R[i - 1]) & 255)
    return bytes(out)


def answer(word, g, c, d):
    """The reply data for a request, or None for no reply."""
    if word in (b'RE', b'RD'):
        if g == 0:
            return {1: A.name.encode() + b'\0', 2: A.mac.upper().encode() + b'\0', 3: b'2.10\0',
                    4: bytes([A.proto]), 5: auth(d) if len(d) == 24 else None,
                    6: le(A.devno - 1, 2), 7: le(SC, 2)}.get(c)
        if g == 2 and 1 <= c <= 16:
            pr = rd('prices')
            return le(int(pr[c - 1]), 2) if len(pr) >= c else b''
        if g == 0xE0 and c == 1:
            k = card()
            if k and k['sc'] != SC:
                error(3, k['no'])
            if not k or k['sc'] != SC:
                return b'\x1f' + bytes(9)  # no card
            return k['bin'] + le(k['raw'], 3) + TYPEID.get(k['t'], '').encode().ljust(2, b'\0')
    elif word == b'WR' and g == 0xE0:
        if c in (0x21, 0x22, 0x23):
            return change(c, d)
        if c == 0x41:
            if card() is None:
                return b'ERROR'
            wr('card', '')
            wr('error', '')
            return b'OK'
        if c == 0x0F:
            e = [int(x) for x in rd('error')]
            return bytes(4) if not e else bytes([e[0]]) + le(e[1] if len(e) > 1 else 0, 4) + \
                le(e[2] if len(e) > 2 else A.devno, 2)
    return None


def main():
    os.makedirs(DIR, exist_ok=True)
    for name, text in (('card', '1 4711 20.000'), ('error', ''), ('prices', '5 10 30 60 4 8 25 50 3 6 20 40 2 4 15 30')):
        if not os.path.exists(os.path.join(DIR, name)):
            wr(name, text)
    s = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    s.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)  # clients bind 0.0.0.0:60970 beside it
    s.bind((A.bind or A.addr, 60970))
    print('ready: ClicksBox %s site code %d' % (A.addr, SC), flush=True)
    while True:
        pkt, peer = s.recvfrom(512)
        p = bytearray(pkt)
        if len(p) != 32 or not (65 <= p[0] <= 90 and 65 <= p[1] <= 90):
            continue
        try:
            enc = decode(p)
        except ValueError as e:
            print('%s: dropped %s: %s' % (peer, pkt.hex(), e), flush=True)
            continue
        try:
            data = answer(bytes(p[0:2]), p[4], p[5], bytes(p[7:7 + min(p[6], 24)]))
        except (ValueError, IndexError) as e:  # a broken state file: no answer
            print('%s: state error %s' % (peer, e), flush=True)
            continue
        print('%s: %s %02X/%02X%s -> %s' % (peer, p[0:2].decode(), p[4], p[5], ' (enc)' if enc else '',
                                             'none' if data is None else data.hex()), flush=True)
        if data is None:
            continue
        a = bytearray(32)
        a[0:4], a[4], a[5], a[6] = b'DATA', p[4], p[5], len(data)
        a[7:7 + len(data)] = data
        if enc:
            encode(a)
        else:
            a[31] = xor(a[:31])
        s.sendto(bytes(a), peer)


if __name__ == '__main__':
    main()
