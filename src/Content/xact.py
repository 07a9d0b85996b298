# Writes the XACT banks the game opens (Content/xact.xgs, Sound Bank.xsb, Wave Bank.xwb) as MonoGame
# reads them, because the XACT tool doesn't run here: categories Global, Default and Music, one cue
# for every name the code plays, all on one short silent PCM wave; music cues and the ship loops loop.
# Usage: python3 xact.py OUTPUT_CONTENT_DIR
import os, struct, sys

MUSIC = ['Menu', 'GameOver', 'Ingame_Loop', 'Ingame_Outro', 'Time_Up']
EFFECTS = ['Menu_Select', 'Menu_Enter', 'Menu_Back', 'Countdown_Beep', 'Countdown_Go', 'Ambient_Seagull',
           'Cannon_Blast', 'Cannon_Powerblast', 'Damage_Impact_1', 'Damage_Impact_2', 'Damage_Screams', 'Respawn',
           'Pickup_Emerge', 'Pickup_Power', 'Pickup_Repairs', 'Pickup_Speed', 'Pickup_Loot', 'Pickup_Expand',
           'Treasure_Unload', 'Treasure_Full', 'Treasure_Load_1', 'Treasure_Load_2', 'Timer_Countdown']
LOOPS = ['Ship_movement_loop', 'Ship_Loop_No_Bells', 'Ship_Loop_One_Bell', 'Ship_Loop_Two_Bells',
         'Ship_Loop_Three_Bells', 'Ship_Loop_Four_Bells', 'Ship_Loop_Five_Bells']
DEFAULT, MUSIC_CATEGORY = 1, 2
CUES = [(n, MUSIC_CATEGORY, True) for n in MUSIC] + [(n, DEFAULT, False) for n in EFFECTS] + [(n, DEFAULT, True) for n in LOOPS]
WAVE_BANK = b'Wave Bank'
RATE = 22050
SILENCE = bytes(RATE // 10 * 2)  # 0.1 s, 16-bit mono
NONE = 0xFFFFFFFF

def pack(fmt, *values):
    return struct.pack('<' + fmt, *values)

def settings():
    categories = [('Global', 0xFFFF, 0), ('Default', 0, 2), ('Music', 0, 3)]
    variables = [('SpeedOfSound', 1, 343.5, 0.0, 1000000.0), ('ReleaseTime', 4 | 2 | 8, 0.0, 0.0, 15000.0),
                 ('AttackTime', 4 | 2 | 8, 0.0, 0.0, 15000.0), ('NumCueInstances', 4 | 2 | 8, 0.0, 0.0, 1024.0),
                 ('Distance', 4 | 1, 0.0, 0.0, 1000000.0), ('DopplerPitchScalar', 4 | 1, 1.0, 0.0, 4.0),
                 ('OrientationAngle', 4 | 1, 0.0, -180.0, 180.0)]
    cats = b''.join(pack('BHHBHBB', 255, 0, 0, 0, parent, 0xB4, flags) for name, parent, flags in categories)
    cat_names = b''.join(n.encode() + b'\0' for n, p, f in categories)
    vars_ = b''.join(pack('Bfff', flags, init, lo, hi) for name, flags, init, lo, hi in variables)
    var_names = b''.join(v[0].encode() + b'\0' for v in variables)
    header_len = 77
    cats_at = header_len
    vars_at = cats_at + len(cats)
    cat_names_at = vars_at + len(vars_)
    var_names_at = cat_names_at + len(cat_names)
    header = b'XGSF' + pack('HHH', 46, 42, 0) + bytes(8) + bytes([3])
    header += pack('HHHHHHH', len(categories), len(variables), 0, 0, 0, 0, 0)
    header += pack('11I', cats_at, vars_at, NONE, NONE, NONE, NONE, cat_names_at, var_names_at, NONE, NONE, NONE)
    assert len(header) == header_len
    return header + cats + vars_ + cat_names + var_names

def sound_bank():
    header_len = 74 + 64
    names = b'\0'.join(n.encode() for n, c, l in CUES) + b'\0'
    wave_banks_at = header_len
    cues_at = wave_banks_at + 64
    names_at = cues_at + 5 * len(CUES)
    sounds_at = names_at + len(names)
    sounds, cues = b'', b''
    for name, category, loop in CUES:
        at = sounds_at + len(sounds)
        cues += pack('BI', 4, at)
        if loop:
            events_at = at + 9 + 1 + 9
            sounds += pack('BHBhBH', 1, category, 0xB4, 0, 0, 0) + pack('B', 1)
            sounds += pack('BIHH', 0xB4, events_at, 0, 0)
            sounds += pack('B', 1) + pack('IHBBHBBHH', 0x20000001, 0, 0xFF, 0x0C, 0, 0, 255, 0, 0)
        else:
            sounds += pack('BHBhBH', 0, category, 0xB4, 0, 0, 0) + pack('HB', 0, 0)
    header = b'SDBK' + pack('HHH', 46, 43, 0) + bytes(8) + bytes([1])
    header += pack('HHHHBHHH', len(CUES), 0, 0, len(CUES), 1, len(CUES), len(names), 0)
    header += pack('10I', cues_at, NONE, names_at, NONE, NONE, NONE, wave_banks_at, NONE, NONE, sounds_at)
    assert len(header) == 74
    return header + b'Sound Bank'.ljust(64, b'\0') + WAVE_BANK.ljust(64, b'\0') + cues + names + sounds

def wave_bank():
    fmt = 0 | (1 << 2) | (RATE << 5) | (2 << 23) | (1 << 31)
    bank = pack('ii', 0, 1) + WAVE_BANK.ljust(64, b'\0') + pack('iii', 24, 64, 4) + bytes(12)
    entries = pack('6I', (len(SILENCE) // 2) << 4, fmt, 0, len(SILENCE), 0, 0)
    at = 52
    segments = []
    for data in (bank, entries, b'', b'', SILENCE):
        segments.append((at, len(data)))
        at += len(data)
    return b'WBND' + pack('ii', 46, 44) + b''.join(pack('II', o, l) for o, l in segments) + bank + entries + SILENCE

out = sys.argv[1]
os.makedirs(out, exist_ok=True)
for name, data in (('xact.xgs', settings()), ('Sound Bank.xsb', sound_bank()), ('Wave Bank.xwb', wave_bank())):
    with open(os.path.join(out, name), 'wb') as f:
        f.write(data)
