# Packs the GLSL shaders in Shaders/ into MonoGame effect .xnb files (MGFX version 10, OpenGL),
# because MonoGame's effect compiler can't run here. Usage: python3 effects.py OUTPUT_CONTENT_DIR
import os, struct, sys

HERE = os.path.dirname(os.path.abspath(__file__))
MATRIX, FLOAT, ARRAY4, TEXTURE = 'matrix', 'float', 'float[4]', 'texture'
IDENTITY = [1.0 if r == c else 0.0 for r in range(4) for c in range(4)]

# name: (vertex shader, pixel shader, parameters in order, [(sampler uniform, parameter, wrap)])
EFFECTS = {
    'Glow': ('Transform.vs.glsl', 'Glow.ps.glsl',
             [('Translation', MATRIX), ('Projection', MATRIX), ('Speed', FLOAT), ('GlowThreshold', FLOAT),
              ('SmoothThreshold', FLOAT), ('Scale', FLOAT), ('MinColor', ARRAY4), ('MaxColor', ARRAY4),
              ('Time', FLOAT), ('GlowTexture', TEXTURE), ('GlowMask', TEXTURE)],
             [('ps_s0', 'GlowTexture', True), ('ps_s1', 'GlowMask', False)]),
    'Cloud': ('Transform.vs.glsl', 'Cloud.ps.glsl',
              [('Translation', MATRIX), ('Projection', MATRIX), ('ShadowStrength', FLOAT), ('Speed', FLOAT),
               ('Time', FLOAT), ('CloudShade', TEXTURE)],
              [('ps_s0', 'CloudShade', True)]),
    'Test': ('Test.vs.glsl', 'Test.ps.glsl',
             [('Translation', MATRIX), ('View', MATRIX), ('Projection', MATRIX)], []),
}

def string(s):
    data = s.encode('utf-8')
    n, out = len(data), b''
    while n >= 0x80:
        out += bytes([(n & 0x7F) | 0x80])
        n >>= 7
    return out + bytes([n]) + data

def i32(v): return struct.pack('<i', v)
def i16(v): return struct.pack('<h', v)
def u16(v): return struct.pack('<H', v)
def f32(v): return struct.pack('<f', v)
def u8(v): return bytes([v])

def parameter(name, kind):
    head = lambda cls, typ, rows, cols: u8(cls) + u8(typ) + string(name) + string('') + i32(0) + u8(rows) + u8(cols)
    if kind == MATRIX:
        return head(2, 3, 4, 4) + i32(0) + i32(0) + b''.join(f32(v) for v in IDENTITY)
    if kind == FLOAT:
        return head(0, 3, 1, 1) + i32(0) + i32(0) + f32(0.0)
    if kind == TEXTURE:
        return head(3, 7, 0, 0) + i32(0) + i32(0)
    element = u8(0) + u8(3) + string('') + string('') + i32(0) + u8(1) + u8(1) + i32(0) + i32(0) + f32(0.0)
    return head(0, 3, 1, 1) + i32(4) + element * 4 + i32(0)

def registers(kind):
    return {MATRIX: 4, FLOAT: 1, ARRAY4: 4, TEXTURE: 0}[kind]

def shader(is_vertex, file, samplers, cbuffer, params):
    code = open(os.path.join(HERE, 'Shaders', file), 'rb').read()
    out = u8(1 if is_vertex else 0) + i32(len(code)) + code
    out += u8(len(samplers))
    for slot, (uniform, param, wrap) in enumerate(samplers):
        out += u8(0) + u8(slot) + u8(slot) + u8(1)
        out += bytes([0 if wrap else 1] * 3) + bytes(4) + u8(0) + i32(4) + i32(0) + f32(0.0)
        out += string(uniform) + u8([p[0] for p in params].index(param))
    out += (u8(1) + u8(cbuffer)) if cbuffer is not None else u8(0)
    attributes = [(n, usage) for n, usage in (('vs_v0', 0), ('vs_v1', 1), ('vs_v2', 2)) if is_vertex and n.encode() in code]
    out += u8(len(attributes)) + b''.join(string(n) + u8(usage) + u8(0) + i16(0) for n, usage in attributes)
    return out

def cbuffer(name, params, wanted):
    entries, offset = [], 0
    for index, (pname, kind) in enumerate(params):
        if wanted(kind):
            entries.append((index, offset))
            offset += registers(kind) * 16
    return string(name) + i16(offset) + i32(len(entries)) + b''.join(i32(i) + u16(o) for i, o in entries)

def effect(key, vs, ps, params, samplers):
    has_ps_uniforms = any(k in (FLOAT, ARRAY4) for n, k in params)
    body = i32(2 if has_ps_uniforms else 1)
    body += cbuffer('vs_uniforms_vec4', params, lambda k: k == MATRIX)
    if has_ps_uniforms:
        body += cbuffer('ps_uniforms_vec4', params, lambda k: k in (FLOAT, ARRAY4))
    body += i32(2) + shader(True, vs, [], 0, params) + shader(False, ps, samplers, 1 if has_ps_uniforms else None, params)
    body += i32(len(params)) + b''.join(parameter(n, k) for n, k in params)
    body += i32(1) + string('Technique1') + i32(0) + i32(1)
    body += string('Pass1') + i32(0) + i32(0) + i32(1) + u8(0) + u8(0) + u8(0)
    return b'MGFX' + u8(10) + u8(0) + i32(key) + body + b'MGFX'

def xnb(blob):
    reader = 'Microsoft.Xna.Framework.Content.EffectReader, MonoGame.Framework, Version=3.8.3.0, Culture=neutral, PublicKeyToken=null'
    payload = u8(1) + string(reader) + i32(0) + u8(0) + u8(1) + i32(len(blob)) + blob
    return b'XNBd' + u8(5) + u8(0) + i32(10 + len(payload)) + payload

out_dir = os.path.join(sys.argv[1], 'Shaders')
os.makedirs(out_dir, exist_ok=True)
for key, (name, (vs, ps, params, samplers)) in enumerate(sorted(EFFECTS.items()), start=0x50490001):
    with open(os.path.join(out_dir, name + '.xnb'), 'wb') as f:
        f.write(xnb(effect(key, vs, ps, params, samplers)))
