// Fragment stage of the light map program, GLSL ES 1.00. A point is lit when it lies nearer the
// centre than the nearest occluder on its ray (the distance map); the light fades with distance
// (invLength is one over the light map's diagonal, spotSize stretches the spot). With R1..R3 the
// shadow test is averaged over neighbouring rays, blurDepth times invWidth apart, for soft edges.
precision mediump float;

uniform sampler2D us_0;
uniform vec2 center;
uniform float invLength;
uniform vec4 diffuseColor;
uniform vec4 ambientColor;
uniform float invWidth;
uniform float blurDepth;
uniform vec2 spotSize;
varying vec2 vv_TexCoord;
varying vec2 vv_WorldPos;

#if defined(R3)
#define RADIUS 3
#elif defined(R2)
#define RADIUS 2
#elif defined(R1)
#define RADIUS 1
#else
#define RADIUS 0
#endif

float lit(float ray, float distance)
{
    vec2 coord = vec2(ray, 0.5);
#ifdef RENDERTARGET
    coord.y = 1.0 - coord.y;
#endif
    return step(distance, texture2D(us_0, coord).r);
}

void main()
{
    float distance = length((vv_WorldPos - center) * spotSize) * invLength;
    float light = lit(vv_TexCoord.x, distance);
    for (int i = 1; i <= RADIUS; i++)
    {
        float offset = float(i) * invWidth * blurDepth;
        light += lit(vv_TexCoord.x + offset, distance) + lit(vv_TexCoord.x - offset, distance);
    }
    light /= float(2 * RADIUS + 1);
    float falloff = clamp(1.0 - distance, 0.0, 1.0);
    vec4 color = diffuseColor * (light * falloff) + ambientColor;
    gl_FragColor = vec4(color.rgb * color.a, color.a);
}
