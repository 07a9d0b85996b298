// Places the quad: position * Translation * Projection (Glow, Cloud).
uniform vec4 vs_uniforms_vec4[8];
uniform vec4 posFixup;
attribute vec4 vs_v0;
attribute vec4 vs_v1;
attribute vec4 vs_v2;
varying vec4 vColor;
varying vec2 vTexCoord;

void main()
{
    mat4 translation = mat4(vs_uniforms_vec4[0], vs_uniforms_vec4[1], vs_uniforms_vec4[2], vs_uniforms_vec4[3]);
    mat4 projection = mat4(vs_uniforms_vec4[4], vs_uniforms_vec4[5], vs_uniforms_vec4[6], vs_uniforms_vec4[7]);
    gl_Position = vec4(vs_v0.xyz, 1.0) * translation * projection;
    vColor = vs_v1;
    vTexCoord = vs_v2.xy;
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
