/*
 * Sets and reads debug labels on GL objects through the EXT entry points.
 */
using System.Text;
using OpenTK.Graphics.ES20;


namespace Evtero.Internal.OpenGL.Extensions
{
    internal class GlExtDebugLabel : IGlDebugLabel
    {
        public void SetObjectLabel(int type, int id, string label)
        {
            GL.Ext.LabelObject((All)type, id, 0, label);
        }

        public string GetObjectlabel(int type, int id)
        {
            StringBuilder label = new StringBuilder(64);
            // Reads into a 64-character buffer and ignores the returned length, so longer labels
            // come back cut short.
            GL.Ext.GetObjectLabel((All)type, id, 64, out var length, label);
            return label.ToString();
        }
    }
}
