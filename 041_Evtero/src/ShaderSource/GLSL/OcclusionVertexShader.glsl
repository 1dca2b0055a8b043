// Vertex stage of the occlusion program, GLSL ES 1.00: the ray cast mesh, one column a ray,
// whose texture coordinates run from the ray's far end to the light's centre in the occluder
// texture.
uniform mat4 uv_Projection;

attribute vec2 av_Pos;
attribute vec2 av_TexCoord;
varying vec2 vv_TexCoord;

void main()
{
    gl_Position = uv_Projection * vec4(av_Pos, 0.0, 1.0);
    vv_TexCoord = av_TexCoord;
#ifdef RENDERTARGET
    vv_TexCoord.y = 1.0 - vv_TexCoord.y;
#endif
}
