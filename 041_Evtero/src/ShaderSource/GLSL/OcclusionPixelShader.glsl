// Fragment stage of the occlusion program, GLSL ES 1.00: where the occluder texture is opaque
// beyond edge, the distance of the point from the light's centre (a fraction of the texture's
// diagonal), elsewhere 1. The distance pass keeps the least of each ray.
precision mediump float;

uniform sampler2D us_0;
uniform vec2 center;
uniform float edge;
varying vec2 vv_TexCoord;

void main()
{
    vec2 coord = vv_TexCoord;
#ifdef RENDERTARGET
    vec2 light = vec2(center.x, 1.0 - center.y);
#else
    vec2 light = center;
#endif
    float occluded = step(edge, texture2D(us_0, coord).a);
    float distance = length(coord - light) * 0.70710678;
    gl_FragColor = vec4(mix(1.0, distance, occluded));
}
