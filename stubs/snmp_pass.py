#!/usr/bin/env python3
"""Stand-in for the changeable part of a copier's SNMP agent: snmpd (stubs/snmpd.conf) runs this as
`pass_persist ROOT` and it serves, below ROOT, values held one per file in the state folder
($RENSALIN_STUBS_STATE), so a test can change them while the agent runs:
  snmp/<oid>          printer status, supplies, trays, covers, prtMarkerLifeCount and the CNT-* counters
                      (octet values as hex, e.g. 00); the type is the one in TABLE
  canon/<id>          Canon counter <id>: 1602.1.11.1.3.1.4.<id> and (same value) .1.11.1.4.1.4.<id>
  canon/lock          Canon lock, 1 enabled / 3 locked; canon/mes1..mes4 the panel lines (writable)
`snmp_pass.py --seed` writes the defaults into the state folder (files that exist are kept)."""
import os, sys

S = os.environ.get('RENSALIN_STUBS_STATE', '.')
M2, PRT = '1.3.6.1.2.1.', '1.3.6.1.2.1.43.'
TABLE = [(M2 + '25.3.2.1.1.1', 'integer', '1'), (M2 + '25.3.2.1.2.1', 'objectid', '.1.3.6.1.2.1.25.3.1.5'),
         (M2 + '25.3.2.1.3.1', 'string', 'Test MFP 123'),
         (M2 + '25.3.2.1.5.1', 'integer', '2'),    # hrDeviceStatus: running
         (M2 + '25.3.5.1.1.1', 'integer', '3'),    # hrPrinterStatus: idle
         (M2 + '25.3.5.1.2.1', 'octet', '00'),     # hrPrinterDetectedErrorState (bits, hex)
         (PRT + '10.2.1.4.1.1', 'counter', '1000')]  # prtMarkerLifeCount: the page counter
for i, (d, s) in enumerate([('Front Cover', 4), ('Right Door', 4)], 1):  # prtCoverTable, 3 = open, 4 = closed
    TABLE += [(PRT + '6.1.1.2.1.%d' % i, 'string', d), (PRT + '6.1.1.3.1.%d' % i, 'integer', str(s))]
# prtInputTable: dimension unit (3 = 1/10000 inch, 4 = micrometre), feed / cross-feed size, capacity,
# level (-3 = some paper), media name, name
for i, t in enumerate([(4, 297000, 210000, 500, 250, 'A4 Plain', 'Tray 1'),
                       (4, 420000, 297000, 500, 100, 'Plain', 'Tray 2'),
                       (3, 116900, 82500, 100, -3, 'Bypass', 'Bypass Tray')], 1):
    for col, ty, v in zip((3, 4, 5, 9, 10, 12, 13), ['integer'] * 5 + ['string'] * 2, t):
        TABLE.append((PRT + '8.2.1.%d.1.%d' % (col, i), ty, str(v)))
# prtMarkerSuppliesTable: class, type, description, unit (7 = impressions), max capacity, level
for i, t in enumerate([(3, 3, 'Black Toner', 20000, 5000), (3, 3, 'Cyan Toner', 10000, 8000),
                       (3, 3, 'Magenta Toner', 10000, 3000), (3, 3, 'Yellow Toner', 10000, 10000),
                       (3, 9, 'Black Drum Unit', 100000, 60000), (3, 6, 'Black Developer', 200000, 150000),
                       (4, 4, 'Waste Toner Box', 100, -3)], 1):
    for col, v in zip((4, 5, 6, 7, 8, 9), t[:3] + (7,) + t[3:]):
        TABLE.append((PRT + '11.1.1.%d.1.%d' % (col, i), 'string' if col == 6 else 'integer', str(v)))
# counters for the CNT-* settings, in the net-snmp play-pen: A3, copy 1-colour, copy colour,
# print b/w, print colour, scan, fax
for i, v in enumerate((100, 20, 200, 300, 150, 70, 10), 1):
    TABLE.append(('1.3.6.1.4.1.8072.9999.9999.1.%d.0' % i, 'counter', str(v)))
CANON = '1.3.6.1.4.1.1602.'
LOCK = CANON + '1.4.3.4.3.1.2.1.1'
MES = {CANON + '1.4.3.4.3.1.%d.1.1' % (n + 2): 'mes%d' % n for n in range(1, 5)}
CANON_SEED = {'101': 5000, '102': 0, '112': 300, '113': 2700, '122': 200, '123': 1800, '301': 777,
              '501': 400, 'lock': 1, 'mes1': '', 'mes2': '', 'mes3': '', 'mes4': ''}


def read(path, default=''):
    try:
        with open(path, encoding='latin-1') as f:
            return f.read().strip()
    except OSError:
        return default


def write(path, text):
    with open(path + '.tmp', 'w', encoding='latin-1') as f:
        f.write(str(text) + '\n')
    os.replace(path + '.tmp', path)


def entries(root):
    """All (oid tuple, oid, type, value) below root, sorted."""
    res = [(o, t, read(os.path.join(S, 'snmp', o), d)) for o, t, d in TABLE]
    res += [(LOCK, 'integer', read(os.path.join(S, 'canon', 'lock'), '1'))]
    res += [(o, 'string', read(os.path.join(S, 'canon', f))) for o, f in MES.items()]
    for f in os.listdir(os.path.join(S, 'canon')) if os.path.isdir(os.path.join(S, 'canon')) else ():
        if f.isdigit():
            v = read(os.path.join(S, 'canon', f), '0')
            res += [(CANON + '1.11.1.%d.1.4.%s' % (c, f), 'integer', v) for c in (3, 4)]
    res = [(tuple(map(int, o.split('.'))), o, t, v) for o, t, v in res if (o + '.').startswith(root + '.')]
    return sorted(res)


def answer(cmd, oid, root):
    key = tuple(map(int, oid.strip('.').split('.')))
    for k, o, t, v in entries(root):
        if k == key if cmd == 'get' else k > key:
            return '.%s\n%s\n%s' % (o, t, v.replace('\n', ' '))
    return 'NONE'


def set_value(oid, value):
    oid = oid.strip('.')
    if oid != LOCK and oid not in MES:
        return 'not-writable'
    ty, _, v = value.partition(' ')
    v = v.strip().strip('"')
    if oid == LOCK:
        if ty != 'integer':
            return 'wrong-type'
        write(os.path.join(S, 'canon', 'lock'), int(v))
    else:
        if ty == 'octet':
            v = bytes.fromhex(v).decode('latin-1')
        write(os.path.join(S, 'canon', MES[oid]), v.replace('\0', ''))
    return 'DONE'


def seed():
    for sub in ('snmp', 'canon'):
        os.makedirs(os.path.join(S, sub), exist_ok=True)
    for path, v in [(os.path.join(S, 'snmp', o), d) for o, t, d in TABLE] + \
            [(os.path.join(S, 'canon', k), v) for k, v in CANON_SEED.items()]:
        if not os.path.exists(path):
            write(path, v)


def main():
    if sys.argv[1:] == ['--seed']:
        return seed()
    root = sys.argv[1].strip('.')
    while True:
        line = sys.stdin.readline()
        if not line:
            return
        cmd = line.strip()
        if not cmd:  # snmpd sends an empty line after a set
            continue
        if cmd == 'PING':
            out = 'PONG'
        else:
            oid = sys.stdin.readline().strip()
            try:
                out = set_value(oid, sys.stdin.readline().strip()) if cmd == 'set' else answer(cmd, oid, root)
            except Exception as e:  # a broken state file must not stop the agent
                sys.stderr.write('snmp_pass: %s\n' % e)
                out = 'NONE' if cmd != 'set' else 'wrong-value'
        sys.stdout.write(out + '\n')
        sys.stdout.flush()


if __name__ == '__main__':
    main()
