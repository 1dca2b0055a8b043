// Fragment stage of the base and uber programs, GLSL ES 1.00. The result is premultiplied by
// alpha: textures that are not (no PREMULTALPHA) are premultiplied here.
precision mediump float;

uniform vec4 bias;

#ifdef TEXTURING
uniform sampler2D us_0;
varying vec2 vv_TexCoord;
#endif

#ifdef COLORING
varying vec4 vv_Color;
#endif

#ifdef COLOR_ADJUST
uniform vec3 br;
uniform mat3 hue;
#endif

#ifdef COLOROFFSET
uniform vec4 clrOffset;
#endif

void main()
{
#ifdef TEXTURING
    vec4 color = texture2D(us_0, vv_TexCoord, bias.x);
#ifdef ALPHATEXTURE
    color = vec4(1.0, 1.0, 1.0, color.a);
#endif
#ifndef PREMULTALPHA
    color.rgb *= color.a;
#endif
#ifdef COLORING
#if defined(ADD)
    color.rgb += vv_Color.rgb * color.a;
    color.a *= vv_Color.a;
    color.rgb *= vv_Color.a;
#elif defined(REPLACE)
    color = vec4(vv_Color.rgb * color.a, color.a) * vv_Color.a;
#else
    color *= vv_Color;
#endif
#endif
#else
#ifdef COLORING
    vec4 color = vv_Color;
#else
    vec4 color = vec4(1.0);
#endif
#endif

#ifdef COLOR_ADJUST
    color.rgb = hue * color.rgb + br * color.a;
#endif
#ifdef COLOROFFSET
    color.rgb += clrOffset.rgb * color.a;
#endif
    gl_FragColor = color;
}
