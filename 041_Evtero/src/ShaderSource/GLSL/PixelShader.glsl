// Fragment stage of the base and uber programs, GLSL ES 1.00. The result is premultiplied by
// alpha: textures that are not (no PREMULTALPHA) are premultiplied here.
precision mediump float;

#if !defined(TEXTURING) && (defined(YUVTEXTURING) || defined(YUVBIPLANARTEXTURING) || defined(TEXTURING2) || defined(TEXTURING3) || defined(TEXTURING4))
// These read the texture coordinates of the first texture too.
#define TEXTURING
#endif

uniform vec4 bias;

#ifdef TEXTURING
uniform sampler2D us_0;
varying vec2 vv_TexCoord;
#endif

#ifdef COLORING
varying vec4 vv_Color;
#endif

#if defined(MASK) || defined(MULTIMASK1) || defined(MULTIMASK2) || defined(MULTIMASK3) || defined(MULTIMASK4) || defined(EDGEMASK) || defined(DISPLACEMENT)
varying vec2 vv_WorldPos;
#endif

#ifdef COLOR_ADJUST
uniform vec3 br;
uniform mat3 hue;
#endif

#ifdef COLOROFFSET
uniform vec4 clrOffset;
#endif

#ifdef YUVTEXTURING
// Y comes from us_0; the chroma planes (and alpha) are read at uf_texFix times its coordinates.
uniform sampler2D us_U;
uniform sampler2D us_V;
uniform vec2 uf_texFix;
#ifdef YUVALPHA
uniform sampler2D us_A;
#endif
#endif

#ifdef YUVBIPLANARTEXTURING
// Y comes from us_0, U and V interleaved from us_U.
uniform sampler2D us_U;
#endif

#if defined(MASK) || defined(MULTIMASK1)
uniform sampler2D us_M;
#endif

#ifdef MASK
uniform vec2 maskPosition;
uniform vec2 maskOrigin;
uniform mat2 maskMatrix;
uniform vec2 maskTexCoord;
uniform vec2 maskTexCoordScale;
#endif

#if defined(TEXTURING2) || defined(MULTIMASK2)
uniform sampler2D us_1;
#endif
#if defined(TEXTURING3) || defined(MULTIMASK3)
uniform sampler2D us_2;
#endif
#if defined(TEXTURING4) || defined(MULTIMASK4) || defined(EDGEMASK) || defined(DISPLACEMENT)
uniform sampler2D us_3;
#endif

#ifdef MULTIMASK1
uniform vec2 mMask1Position;
uniform vec2 mMask1Origin;
uniform mat2 mMask1Transform;
uniform vec2 mMask1InvTex;
#endif
#ifdef MULTIMASK2
uniform vec2 mMask2Position;
uniform vec2 mMask2Origin;
uniform mat2 mMask2Transform;
uniform vec2 mMask2InvTex;
#endif
#ifdef MULTIMASK3
uniform vec2 mMask3Position;
uniform vec2 mMask3Origin;
uniform mat2 mMask3Transform;
uniform vec2 mMask3InvTex;
#endif
#if defined(MULTIMASK4) || defined(EDGEMASK) || defined(DISPLACEMENT)
uniform vec2 mMask4Position;
uniform vec2 mMask4Origin;
uniform mat2 mMask4Transform;
uniform vec2 mMask4InvTex;
#endif
#if defined(EDGEMASK) || defined(DISPLACEMENT)
uniform float factor;
uniform float smoothStep;
#endif

#if defined(MASK) || defined(MULTIMASK1) || defined(MULTIMASK2) || defined(MULTIMASK3) || defined(MULTIMASK4) || defined(EDGEMASK) || defined(DISPLACEMENT)
// A mask's coordinates for the drawn point: back through the mask's placement (its position,
// its inverted transform, its origin), then scaled into texture coordinates. The matrices hold
// A, B, C, D with x' = A x + B y, y' = C x + D y, which is the row vector times the matrix here.
vec2 maskCoord(vec2 position, vec2 origin, mat2 inverse, vec2 scale)
{
    return ((vv_WorldPos - position) * inverse + origin) * scale;
}

float maskAlpha(sampler2D mask, vec2 coord)
{
#ifdef RENDERTARGET4
    coord.y = 1.0 - coord.y;
#endif
    return texture2D(mask, coord).a;
}
#endif

void main()
{
#if defined(TEXTURING) || defined(YUVTEXTURING) || defined(YUVBIPLANARTEXTURING)
    vec2 coord = vv_TexCoord;
#ifdef DISPLACEMENT
    // The fourth mask's red and green, centred on 0.5, move the sampled point by factor. The
    // displacement variant takes smoothStep as the map's scroll along both its axes.
    vec2 shift = texture2D(us_3, maskCoord(mMask4Position, mMask4Origin, mMask4Transform, mMask4InvTex) + vec2(smoothStep)).rg - 0.5;
    coord += shift * factor;
#endif
#endif

#if defined(YUVTEXTURING) || defined(YUVBIPLANARTEXTURING)
    float y = texture2D(us_0, coord, bias.x).r;
#ifdef YUVTEXTURING
    float u = texture2D(us_U, coord * uf_texFix).r - 0.5;
    float v = texture2D(us_V, coord * uf_texFix).r - 0.5;
#else
    vec2 uv = texture2D(us_U, coord).rg - 0.5;
    float u = uv.x;
    float v = uv.y;
#endif
    vec4 color = vec4(y + 1.402 * v, y - 0.344 * u - 0.714 * v, y + 1.772 * u, 1.0);
#if defined(YUVTEXTURING) && defined(YUVALPHA)
    color.a = texture2D(us_A, coord * uf_texFix).r;
#endif
    color.rgb = clamp(color.rgb, 0.0, 1.0) * color.a;
#ifdef COLORING
    color *= vv_Color;
#endif
#elif defined(TEXTURING)
    vec4 color = texture2D(us_0, coord, bias.x);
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

#ifdef TEXTURING2
    vec4 second = texture2D(us_1, vv_TexCoord);
#if defined(ADD1)
    color.rgb += second.rgb * color.a;
#else
    color *= second;
#endif
#endif
#ifdef TEXTURING3
    vec4 third = texture2D(us_2, vv_TexCoord);
#if defined(ADD2)
    color.rgb += third.rgb * color.a;
#else
    color *= third;
#endif
#endif
#ifdef TEXTURING4
    vec4 fourth = texture2D(us_3, vv_TexCoord);
#if defined(ADD3)
    color.rgb += fourth.rgb * color.a;
#else
    color *= fourth;
#endif
#endif

#ifdef COLOR_ADJUST
    color.rgb = hue * color.rgb + br * color.a;
#endif
#ifdef COLOROFFSET
    color.rgb += clrOffset.rgb * color.a;
#endif

#ifdef MASK
    color *= maskAlpha(us_M, maskTexCoord + ((vv_WorldPos - maskPosition) * maskMatrix + maskOrigin) * maskTexCoordScale);
#endif

#if defined(MULTIMASK1) || defined(MULTIMASK2) || defined(MULTIMASK3) || defined(MULTIMASK4)
    // The masks are combined by sum (MULTIMASKADD), difference (MULTIMASKXOR) or, by default,
    // product.
#if defined(MULTIMASKADD) || defined(MULTIMASKXOR)
    float masks = 0.0;
#else
    float masks = 1.0;
#endif
#ifdef MULTIMASK1
    float m1 = maskAlpha(us_M, maskCoord(mMask1Position, mMask1Origin, mMask1Transform, mMask1InvTex));
#endif
#ifdef MULTIMASK2
    float m2 = maskAlpha(us_1, maskCoord(mMask2Position, mMask2Origin, mMask2Transform, mMask2InvTex));
#endif
#ifdef MULTIMASK3
    float m3 = maskAlpha(us_2, maskCoord(mMask3Position, mMask3Origin, mMask3Transform, mMask3InvTex));
#endif
#ifdef MULTIMASK4
    float m4 = maskAlpha(us_3, maskCoord(mMask4Position, mMask4Origin, mMask4Transform, mMask4InvTex));
#endif
#if defined(MULTIMASKADD)
#define COMBINE(m) masks = min(masks + m, 1.0)
#elif defined(MULTIMASKXOR)
#define COMBINE(m) masks = abs(masks - m)
#else
#define COMBINE(m) masks *= m
#endif
#ifdef MULTIMASK1
    COMBINE(m1);
#endif
#ifdef MULTIMASK2
    COMBINE(m2);
#endif
#ifdef MULTIMASK3
    COMBINE(m3);
#endif
#ifdef MULTIMASK4
    COMBINE(m4);
#endif
    color *= masks;
#endif

#ifdef EDGEMASK
    // Shown where the fourth mask's value is below the edge, fading over smoothStep.
    float edge = maskAlpha(us_3, maskCoord(mMask4Position, mMask4Origin, mMask4Transform, mMask4InvTex));
    color *= 1.0 - smoothstep(factor - abs(smoothStep), factor + abs(smoothStep), edge);
#endif

    gl_FragColor = color;
}
