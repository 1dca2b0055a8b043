// Fragment stage of the blur program, GLSL ES 1.00: the average of 2 * RADIUS + 1 taps spaced
// v_size apart along one axis. The radius is the number of R1..R7 defines. With REPLACE the
// result is incolor with the blurred alpha (times alphaMultiplier), premultiplied.
precision mediump float;

uniform sampler2D us_0;
uniform vec4 bias;
uniform vec2 v_size;
varying vec2 vv_TexCoord;

#ifdef REPLACE
uniform vec4 incolor;
uniform float alphaMultiplier;
#endif

#if defined(R7)
#define RADIUS 7
#elif defined(R6)
#define RADIUS 6
#elif defined(R5)
#define RADIUS 5
#elif defined(R4)
#define RADIUS 4
#elif defined(R3)
#define RADIUS 3
#elif defined(R2)
#define RADIUS 2
#elif defined(R1)
#define RADIUS 1
#else
#define RADIUS 0
#endif

vec4 tap(vec2 coord)
{
    vec4 color = texture2D(us_0, coord, bias.x);
#ifndef PREMULTALPHA
    color.rgb *= color.a;
#endif
    return color;
}

void main()
{
    vec4 sum = tap(vv_TexCoord);
    for (int i = 1; i <= RADIUS; i++)
    {
        vec2 offset = v_size * float(i);
        sum += tap(vv_TexCoord + offset) + tap(vv_TexCoord - offset);
    }
    sum /= float(2 * RADIUS + 1);
#ifdef REPLACE
    float alpha = sum.a * alphaMultiplier * incolor.a;
    gl_FragColor = vec4(incolor.rgb * alpha, alpha);
#else
    gl_FragColor = sum;
#endif
}
