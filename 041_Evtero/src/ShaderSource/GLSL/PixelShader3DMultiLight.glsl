// Fragment stage of the lit 3D program, GLSL ES 1.00: Lambert diffuse and Phong specular from up
// to five point lights and one directional light, over the ambient colour (with no light, unlit); the diffuse texture
// (us_0, unit 0), the normal map (us_1, unit 5), the specular colour map (us_2, unit 6) and the
// reflection cube map (us_A, unit 3) - the units the multi-light effect binds them to - each join
// when their define is set. The result is premultiplied by alpha.
precision mediump float;

uniform sampler2D us_0;
uniform vec4 bias;
uniform vec4 diffuseColor;
uniform vec4 ambientColor;
uniform vec4 specularColor;
uniform float shininess;
uniform vec3 eyePosition;
uniform vec3 lightPosition1;
uniform vec3 lightPosition2;
uniform vec3 lightPosition3;
uniform vec3 lightPosition4;
uniform vec3 lightPosition5;
uniform vec3 lightDirection;
varying vec3 vv_WorldPos;

#ifdef UV
varying vec2 vv_TexCoord;
#endif
#ifdef COLOR
varying vec4 vv_Color;
#endif
#ifdef NORMALS
varying vec3 vv_Normal;
#endif
#ifdef TANGENT
varying vec3 vv_Tangent;
#endif
#ifdef SPECULARCOLORMAP
uniform sampler2D us_2;
#endif
#ifdef NORMALMAP
uniform sampler2D us_1;
#endif
#ifdef REFLECTIONMAP
uniform samplerCube us_A;
#endif

vec3 normal;
vec3 toEye;
vec3 diffuseSum;
vec3 specularSum;

void addLight(vec3 toLight)
{
    vec3 l = normalize(toLight);
    diffuseSum += vec3(max(dot(normal, l), 0.0));
#ifdef SPECULAR
    vec3 r = reflect(-l, normal);
    specularSum += vec3(pow(max(dot(r, toEye), 0.0), max(shininess, 1.0)));
#endif
}

void main()
{
#ifdef NORMALS
    normal = normalize(vv_Normal);
#else
    normal = vec3(0.0, 0.0, 1.0);
#endif
#if defined(NORMALMAP) && defined(TANGENT) && defined(UV)
    vec3 tangent = normalize(vv_Tangent);
    vec3 bitangent = cross(normal, tangent);
    vec3 bump = texture2D(us_1, vv_TexCoord).xyz * 2.0 - 1.0;
    normal = normalize(mat3(tangent, bitangent, normal) * bump);
#endif
    toEye = normalize(eyePosition - vv_WorldPos);
    diffuseSum = vec3(0.0);
    specularSum = vec3(0.0);
#ifdef POINTLIGHT1
    addLight(lightPosition1 - vv_WorldPos);
#endif
#ifdef POINTLIGHT2
    addLight(lightPosition2 - vv_WorldPos);
#endif
#ifdef POINTLIGHT3
    addLight(lightPosition3 - vv_WorldPos);
#endif
#ifdef POINTLIGHT4
    addLight(lightPosition4 - vv_WorldPos);
#endif
#ifdef POINTLIGHT5
    addLight(lightPosition5 - vv_WorldPos);
#endif
#ifdef DIRECTIONLIGHT
    addLight(-lightDirection);
#endif
#if !defined(POINTLIGHT1) && !defined(POINTLIGHT2) && !defined(POINTLIGHT3) && !defined(POINTLIGHT4) && !defined(POINTLIGHT5) && !defined(DIRECTIONLIGHT)
    // No light at all (the model-view effect's unlit meshes, or a scene without lights): the
    // surface shows unlit rather than black.
    diffuseSum = vec3(1.0);
#endif

#if defined(TEXTURING) && defined(UV)
    vec4 base = texture2D(us_0, vv_TexCoord, bias.x);
#ifndef PREMULTALPHA
    base.rgb *= base.a;
#endif
#else
    vec4 base = vec4(1.0);
#endif
#ifdef COLOR
    base *= vv_Color;
#endif
#ifdef DIFFUSECOLOR
    base.rgb *= diffuseColor.rgb;
#endif

    vec3 color = base.rgb * diffuseSum;
#ifdef AMBIENTCOLOR
    color += base.rgb * ambientColor.rgb;
#endif
#ifdef SPECULAR
    vec3 specular = vec3(1.0);
#ifdef SPECULARCOLOR
    specular = specularColor.rgb;
#endif
#if defined(SPECULARCOLORMAP) && defined(UV)
    specular *= texture2D(us_2, vv_TexCoord).rgb;
#endif
    color += specular * specularSum * base.a;
#endif
#ifdef REFLECTIONMAP
    color += textureCube(us_A, reflect(-toEye, normal)).rgb * base.a * 0.5;
#endif
    gl_FragColor = vec4(color, base.a);
}
