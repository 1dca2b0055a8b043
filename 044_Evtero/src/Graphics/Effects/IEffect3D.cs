/*
 * 3D effect inputs: a model matrix, a camera position with an ambient color, and a material.
 */
namespace Evtero.Graphics.Effects
{
    public interface IEffect3D
    {
        void SetModel(ref Matrix4D model);

        void SetView(ref Vector3D cameraPos, ref ColorF ambientColor);

        void SetMaterial(Material material);
    }
}
