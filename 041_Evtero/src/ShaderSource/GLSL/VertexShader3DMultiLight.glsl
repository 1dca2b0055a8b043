// Vertex stage of the lit 3D program, GLSL ES 1.00: positions in model space are projected by
// uv_Projection (model-view-projection); model4 moves them and their normals into world space,
// where the lights and the eye are. Texture coordinates come with UV.
uniform mat4 uv_Projection;
uniform mat4 model4;

attribute vec3 av_Pos;
varying vec3 vv_WorldPos;

#ifdef UV
attribute vec2 av_TexCoord;
varying vec2 vv_TexCoord;
#endif
#ifdef COLOR
attribute vec4 av_Color;
varying vec4 vv_Color;
#endif
#ifdef NORMALS
attribute vec3 av_Normal;
varying vec3 vv_Normal;
#endif
#ifdef TANGENT
attribute vec3 av_Tangent;
varying vec3 vv_Tangent;
#endif

void main()
{
    gl_Position = uv_Projection * vec4(av_Pos, 1.0);
    vv_WorldPos = (model4 * vec4(av_Pos, 1.0)).xyz;
#ifdef UV
    vv_TexCoord = av_TexCoord;
#endif
#ifdef COLOR
    vv_Color = av_Color;
#endif
#ifdef NORMALS
    vv_Normal = (model4 * vec4(av_Normal, 0.0)).xyz;
#endif
#ifdef TANGENT
    vv_Tangent = (model4 * vec4(av_Tangent, 0.0)).xyz;
#endif
}
