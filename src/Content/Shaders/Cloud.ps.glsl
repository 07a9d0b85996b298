// Cloud shadows: the CloudShade texture scrolled with Time * Speed, darkened by ShadowStrength.
// Registers: ShadowStrength 0, Speed 1, Time 2.
uniform vec4 ps_uniforms_vec4[3];
uniform sampler2D ps_s0; // CloudShade
varying vec4 vColor;
varying vec2 vTexCoord;

void main()
{
    float strength = ps_uniforms_vec4[0].x;
    float offset = ps_uniforms_vec4[2].x * ps_uniforms_vec4[1].x;
    float shade = texture2D(ps_s0, vTexCoord + vec2(offset, offset * 0.5)).a;
    gl_FragColor = vec4(0.0, 0.0, 0.0, shade * strength * vColor.a);
}
