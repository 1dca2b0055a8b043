/*
 * Describes stencil test settings as a named scene object: the enable flag, the reference value
 * and the masks, one operation for each test outcome, and the compare function.
 */
namespace Evtero.Resource.Scene.V1
{
	public class StencilEffect : SceneObjectResource
	{
		public bool Enable { get; set; }
		public int ReferenceValue { get; set; }
		public uint Mask { get; set; }
		public uint WriteMask { get; set; }
		public Evtero.Graphics.States.StencilOperation Fail { get; set; }
		public Evtero.Graphics.States.StencilOperation ZFail { get; set; }
		public Evtero.Graphics.States.StencilOperation ZPass { get; set; }
		public Evtero.Graphics.CompareFunction Function { get; set; }
	}
}
