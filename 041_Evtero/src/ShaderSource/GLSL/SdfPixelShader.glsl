// Fragment stage of the signed distance field program, GLSL ES 1.00. The texture's alpha is
// the distance to the glyph's edge, 0.5 on the edge. Each layer turns it into coverage: dilate
// moves its edge outwards, contrast sharpens it, dissolve fades it; the face lies over the
// outline, both over the underlayer, which is sampled at an offset. TEXTURING2..4 fill the
// face, outline and underlayer with a texture. The result is premultiplied by alpha.
precision mediump float;

uniform sampler2D us_0;
uniform vec4 bias;
varying vec2 vv_TexCoord;

#ifdef COLORING
varying vec4 vv_Color;
#endif

uniform float faceContrast;
uniform float faceDilate;
uniform float faceDissolve;
uniform vec4 faceColor;
uniform float outlineContrast;
uniform float outlineDilate;
uniform float outlineDissolve;
uniform vec4 outlineColor;
uniform float underLayerContrast;
uniform float underLayerDilate;
uniform float underLayerDissolve;
uniform vec2 underLayerOffset;
uniform vec4 underLayerColor;

#ifdef TEXTURING2
uniform sampler2D us_1;
#endif
#ifdef TEXTURING3
uniform sampler2D us_2;
#endif
#ifdef TEXTURING4
uniform sampler2D us_3;
#endif

float coverage(float distance, float dilate, float contrast, float dissolve)
{
    return clamp((distance - 0.5 + dilate) * contrast + 0.5, 0.0, 1.0) * (1.0 - dissolve);
}

vec4 over(vec4 top, vec4 bottom)
{
    return top + bottom * (1.0 - top.a);
}

void main()
{
    float distance = texture2D(us_0, vv_TexCoord, bias.x).a;
    vec4 color = vec4(0.0);

#ifdef UNDERLAYER
    float underDistance = texture2D(us_0, vv_TexCoord - underLayerOffset, bias.x).a;
    vec4 under = underLayerColor;
#ifdef TEXTURING4
    under *= texture2D(us_3, vv_TexCoord);
#endif
    under.a *= coverage(underDistance, underLayerDilate, underLayerContrast, underLayerDissolve);
    color = over(vec4(under.rgb * under.a, under.a), color);
#endif

#ifdef OUTLINE
    vec4 outline = outlineColor;
#ifdef TEXTURING3
    outline *= texture2D(us_2, vv_TexCoord);
#endif
    outline.a *= coverage(distance, outlineDilate, outlineContrast, outlineDissolve);
    color = over(vec4(outline.rgb * outline.a, outline.a), color);
#endif

#ifdef FACE
    vec4 face = faceColor;
#ifdef TEXTURING2
    face *= texture2D(us_1, vv_TexCoord);
#endif
    face.a *= coverage(distance, faceDilate, faceContrast, faceDissolve);
    color = over(vec4(face.rgb * face.a, face.a), color);
#endif

#ifdef COLORING
    color *= vv_Color;
#endif
    gl_FragColor = color;
}
