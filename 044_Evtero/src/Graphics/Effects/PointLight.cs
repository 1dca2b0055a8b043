/*
 * Point light effect. SetParameters brings the light position into the model's space through the
 * inverse model matrix and stores the model-view product and the eye position. It also copies the
 * color and the three attenuation terms. Begin adds this light's own define bit to the shared
 * light setup.
 */
using System.Runtime.CompilerServices;

namespace Evtero.Graphics.Effects
{
	/// <summary>
	/// Light point. A three dimensional light source which emanating light in all directions. Example is a light bulb.
	/// </summary>
	public class PointLight : AbstractLight, IPointLight
	{
		public PointLight(RenderSupport renderSupport) : base(renderSupport, IntType, InterfaceMask)
		{
		}

		public static readonly uint InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.PointLightInterface;
		public static readonly int  IntType       = EffectRegistrator.DefaultEffectRegistrator.PointLightIntType;

		public void SetParameters(ref Matrix4D model, ref Matrix4D view, ref PointLightParameters parameters)
		{
			Matrix4D inverteModel;
			Matrix4D.Invert(ref model, out inverteModel);
			// Inverting the model matrix carries the given position into the mesh's own space, the
			// same space the eye position below is expressed in.
			Matrix4D.Transform(ref parameters.Position, ref inverteModel, out Parameters.Position);

			Matrix4D.Multiply4X3(ref model, ref view, out Parameters.MveParameters.ModelView);
			Matrix4D.Invert(ref Parameters.MveParameters.ModelView, out inverteModel);

			Vector3D zeroVector = Vector3D.Zero;
			// The origin of eye space sent through the inverse model-view gives the eye in model
			// space.
			Matrix4D.Transform(ref zeroVector, ref inverteModel, out Parameters.MveParameters.EyePosition);

			Parameters.ConstantAtt = parameters.ConstantAtt;
			Parameters.LinearAtt   = parameters.LinearAtt;
			Parameters.QuadAtt     = parameters.QuadAtt;

			Parameters.Color = parameters.Color;
		}

		public override AbstractProgram Begin(IDeviceContext context, ulong defines)
		{
			return base.Begin(context, defines | 4096ul);
		}

		public override bool Equals(Effect other)
		{
			PointLight pointLight = other as PointLight;
			return pointLight != null && pointLight == this;
		}
	}
}
