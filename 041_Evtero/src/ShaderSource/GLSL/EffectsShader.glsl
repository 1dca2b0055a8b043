// Fragment stage of the single colour effects (BRIGHTNESS, CONTRAST, SATURATION, HUE), GLSL ES
// 1.00, on premultiplied colour like PixelShader.glsl.
precision mediump float;

uniform vec4 bias;

#ifdef TEXTURING
uniform sampler2D us_0;
varying vec2 vv_TexCoord;
#endif

#ifdef COLORING
varying vec4 vv_Color;
#endif

#ifdef BRIGHTNESS
uniform vec3 br;
#endif

#ifdef CONTRAST
uniform float ctr;
uniform vec3 middle;
#endif

#ifdef SATURATION
uniform float sat;
uniform vec3 yconv;
#endif

#ifdef HUE
uniform mat3 hue;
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
    color *= vv_Color;
#endif
#else
#ifdef COLORING
    vec4 color = vv_Color;
#else
    vec4 color = vec4(1.0);
#endif
#endif

#ifdef BRIGHTNESS
    color.rgb += br * color.a;
#endif
#ifdef CONTRAST
    color.rgb = color.rgb * ctr + middle * color.a;
#endif
#ifdef SATURATION
    // yconv holds the luma weights already scaled by (1 - sat).
    color.rgb = color.rgb * sat + vec3(dot(color.rgb, yconv));
#endif
#ifdef HUE
    color.rgb = hue * color.rgb;
#endif
    gl_FragColor = color;
}
