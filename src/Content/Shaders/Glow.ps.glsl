// A glow that pulses between MinColor and MaxColor, shown through the mask.
// Registers: Speed 0, GlowThreshold 1, SmoothThreshold 2, Scale 3, MinColor 4-7, MaxColor 8-11, Time 12.
uniform vec4 ps_uniforms_vec4[13];
uniform sampler2D ps_s0; // GlowTexture
uniform sampler2D ps_s1; // GlowMask
varying vec4 vColor;
varying vec2 vTexCoord;

void main()
{
    float speed = ps_uniforms_vec4[0].x;
    float threshold = ps_uniforms_vec4[1].x;
    float smoothing = ps_uniforms_vec4[2].x;
    float scale = ps_uniforms_vec4[3].x;
    vec4 minColor = vec4(ps_uniforms_vec4[4].x, ps_uniforms_vec4[5].x, ps_uniforms_vec4[6].x, ps_uniforms_vec4[7].x);
    vec4 maxColor = vec4(ps_uniforms_vec4[8].x, ps_uniforms_vec4[9].x, ps_uniforms_vec4[10].x, ps_uniforms_vec4[11].x);
    float time = ps_uniforms_vec4[12].x;

    float glow = texture2D(ps_s0, vTexCoord * scale + vec2(time * speed, time * speed * 0.5)).r;
    float pulse = glow * (0.75 + 0.25 * sin(time * 3.0));
    float amount = smoothstep(threshold - smoothing, threshold + smoothing, pulse);
    vec4 color = mix(minColor, maxColor, amount);
    color.a *= texture2D(ps_s1, vTexCoord).a * vColor.a;
    gl_FragColor = color;
}
