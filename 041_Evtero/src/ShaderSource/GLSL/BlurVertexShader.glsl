// Vertex stage of the blur program, GLSL ES 1.00: as VertexShader.glsl, always textured.
uniform mat4 uv_Projection;

attribute vec2 av_Pos;
attribute vec2 av_TexCoord;
varying vec2 vv_TexCoord;

#ifdef INSTANCING
attribute vec4 av_PosInstance;   // x, y, width, height
attribute vec4 av_TexInstance;   // u, v, du, dv
attribute vec2 av_Origin;
attribute vec4 av_Transform;     // A, B, C, D: x' = A x + B y, y' = C x + D y
#endif

void main()
{
#ifdef INSTANCING
    vec2 local = av_Pos * av_PosInstance.zw - av_Origin;
    mat2 transform = mat2(av_Transform.x, av_Transform.z, av_Transform.y, av_Transform.w);
    gl_Position = uv_Projection * vec4(transform * local + av_PosInstance.xy, 0.0, 1.0);
    vv_TexCoord = av_TexInstance.xy + av_TexCoord * av_TexInstance.zw;
#else
    gl_Position = uv_Projection * vec4(av_Pos, 0.0, 1.0);
    vv_TexCoord = av_TexCoord;
#endif
#ifdef RENDERTARGET
    vv_TexCoord.y = 1.0 - vv_TexCoord.y;
#endif
}
