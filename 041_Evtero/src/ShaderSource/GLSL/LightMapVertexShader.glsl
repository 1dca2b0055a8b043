// Vertex stage of the light map program, GLSL ES 1.00: the reverse ray cast mesh over the light
// map, whose texture coordinates give each point's ray in the distance map.
uniform mat4 uv_Projection;

attribute vec2 av_Pos;
attribute vec2 av_TexCoord;
varying vec2 vv_TexCoord;
varying vec2 vv_WorldPos;

void main()
{
    gl_Position = uv_Projection * vec4(av_Pos, 0.0, 1.0);
    vv_TexCoord = av_TexCoord;
    vv_WorldPos = av_Pos;
}
