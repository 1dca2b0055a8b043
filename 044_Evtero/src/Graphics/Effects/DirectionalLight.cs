/*
 * Directional light effect. SetParameters maps the light direction through the transposed model
 * matrix, stores the model-view product, and derives the eye position by sending the origin
 * through the inverse of that product. It also copies the light color. Begin adds this light's own
 * define bit before running the shared light setup.
 */
using System.Runtime.CompilerServices;

namespace Evtero.Graphics.Effects
{
	/// <summary>
	/// A directional light transmits light in parallel rays. Example is the sun.
	/// It has no position attribute and compute the diffuse factor without distance attenuation.
	/// </summary>
	public class DirectionalLight : AbstractLight, IDirectionalLight
	{
		public DirectionalLight(RenderSupport renderSupport) : base(renderSupport, IntType, InterfaceMask)
		{
		}

		public static readonly uint InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.DirectionalLightInterface;
		public static readonly int  IntType       = EffectRegistrator.DefaultEffectRegistrator.DirectionalLightIntType;

		public void SetParameters(ref Matrix4D model, ref Matrix4D view, ref DirectionalLightParameters parameters)
		{
			Matrix4D inverteModel;
			Matrix4D.Transpose(ref model, out inverteModel);
			Matrix4D.Transform(ref parameters.Direction, ref inverteModel, out Parameters.Direction);

			Matrix4D.Multiply4X3(ref model, ref view, out Parameters.MveParameters.ModelView);
			Matrix4D.Invert(ref Parameters.MveParameters.ModelView, out inverteModel);

			Vector3D zeroVector = Vector3D.Zero;
			// The eye sits at the origin of eye space, so the inverse model-view gives its
			// position in the model's space.
			Matrix4D.Transform(ref zeroVector, ref inverteModel, out Parameters.MveParameters.EyePosition);

			Parameters.Color = parameters.Color;
		}

		public override AbstractProgram Begin(IDeviceContext context, ulong defines)
		{
			return base.Begin(context, defines | 2048ul);
		}

		public override bool Equals(Effect other)
		{
			DirectionalLight directionalLight = other as DirectionalLight;
			// Matches only another DirectionalLight that compares == to this one.
			return directionalLight != null && directionalLight == this;
		}
	}
}
