// Vertex stage of the 2D programs (base, uber and colour effects), GLSL ES 1.00. The program
// puts a "#define NAME" line in front for each feature of its variant.
#if !defined(TEXTURING) && (defined(YUVTEXTURING) || defined(YUVBIPLANARTEXTURING) || defined(TEXTURING2) || defined(TEXTURING3) || defined(TEXTURING4))
// These read the texture coordinates of the first texture too.
#define TEXTURING
#endif

uniform mat4 uv_Projection;

#ifdef POSITION3D
attribute vec3 av_Pos;
#else
attribute vec2 av_Pos;
#endif

#ifdef TEXTURING
attribute vec2 av_TexCoord;
varying vec2 vv_TexCoord;
#endif

#ifdef COLORING
attribute vec4 av_Color;
varying vec4 vv_Color;
#endif

#if defined(MASK) || defined(MULTIMASK1) || defined(MULTIMASK2) || defined(MULTIMASK3) || defined(MULTIMASK4) || defined(EDGEMASK) || defined(DISPLACEMENT)
#define WORLDPOSITION
// The drawn point before projection, in the coordinates masks are placed in.
varying vec2 vv_WorldPos;
#endif

#ifdef INSTANCING
// One quad per instance: the unit quad of av_Pos is scaled to the instance's size, moved by
// its origin, transformed by its 2x2 matrix and placed at its position.
attribute vec4 av_PosInstance;   // x, y, width, height
attribute vec4 av_TexInstance;   // u, v, du, dv
attribute vec2 av_Origin;
attribute vec4 av_Transform;     // A, B, C, D: x' = A x + B y, y' = C x + D y
#endif

void main()
{
#ifdef INSTANCING
    vec2 local = av_Pos.xy * av_PosInstance.zw - av_Origin;
    mat2 transform = mat2(av_Transform.x, av_Transform.z, av_Transform.y, av_Transform.w);
    vec2 world = transform * local + av_PosInstance.xy;
    gl_Position = uv_Projection * vec4(world, 0.0, 1.0);
#ifdef TEXTURING
    vv_TexCoord = av_TexInstance.xy + av_TexCoord * av_TexInstance.zw;
#endif
#else
    vec2 world = av_Pos.xy;
#ifdef POSITION3D
    gl_Position = uv_Projection * vec4(av_Pos, 1.0);
#else
    gl_Position = uv_Projection * vec4(av_Pos, 0.0, 1.0);
#endif
#ifdef TEXTURING
    vv_TexCoord = av_TexCoord;
#endif
#endif

#ifdef TEXTURING
#ifdef RENDERTARGET
    // A render target is drawn with its first row at the bottom.
    vv_TexCoord.y = 1.0 - vv_TexCoord.y;
#endif
#endif

#ifdef COLORING
    vv_Color = av_Color;
#endif
#ifdef WORLDPOSITION
    vv_WorldPos = world;
#endif
}
