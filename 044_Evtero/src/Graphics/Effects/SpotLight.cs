/*
 * Spot light effect. SetParameters maps the position and the target into model space with the
 * inverse model matrix and derives the cone direction from them. It stores the model-view product
 * and the eye position, and copies the color, attenuation and cone settings. Begin adds this
 * light's own define bit before the shared light setup.
 */
using System.Runtime.CompilerServices;

namespace Evtero.Graphics.Effects
{
	/// <summary>
	/// Light spot. A three dimensional light source in the form of a cone.
	/// </summary>
	public class SpotLight : AbstractLight, ISpotLight
	{
		public SpotLight(RenderSupport renderSupport) : base(renderSupport, IntType, InterfaceMask)
		{
		}

		public static readonly uint InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.SpotLightInterface;
		public static readonly int  IntType       = EffectRegistrator.DefaultEffectRegistrator.SpotLightIntType;

		public void SetParameters(ref Matrix4D model, ref Matrix4D view, ref SpotLightParameters parameters)
		{
			Matrix4D inverteModel;
			Matrix4D.Invert(ref model, out inverteModel);

			Matrix4D.Transform(ref parameters.Position, ref inverteModel, out Parameters.Position);
			// Direction first holds the transformed target, so the subtraction below can write its
			// result back into the same field.
			Matrix4D.Transform(ref parameters.TargetPosition, ref inverteModel, out Parameters.Direction);
			// Direction is position minus target, pointing from the target toward the light: a
			// position of (0,5,0) with a target of (0,0,0) gives (0,5,0).
			Vector3D.Subtract(ref Parameters.Position, ref Parameters.Direction, out Parameters.Direction);

			Matrix4D.Multiply4X3(ref model, ref view, out Parameters.MveParameters.ModelView);
			Matrix4D.Invert(ref Parameters.MveParameters.ModelView, out inverteModel);

			Vector3D zeroVector = Vector3D.Zero;
			Matrix4D.Transform(ref zeroVector, ref inverteModel, out Parameters.MveParameters.EyePosition);

			Parameters.ConstantAtt = parameters.ConstantAtt;
			Parameters.LinearAtt   = parameters.LinearAtt;
			Parameters.QuadAtt     = parameters.QuadAtt;

			Parameters.Color = parameters.Color;

			Parameters.SpotCutoff = parameters.SpotCutoff;
			Parameters.SpotExp    = parameters.SpotExp;
		}

		public override AbstractProgram Begin(IDeviceContext context, ulong defines)
		{
			return base.Begin(context, defines | 8192ul);
		}

		public override bool Equals(Effect other)
		{
			SpotLight spotLight = other as SpotLight;
			return spotLight != null && spotLight == this;
		}
	}
}
