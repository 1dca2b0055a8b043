/*
 * Effect that needs only a model-view matrix. SetModelView stores the model and view product in a
 * parameter block. Begin picks program 9, adds the define bits of whatever texture sits in slot 0,
 * and uploads the block. End does nothing, as this effect binds no textures.
 */
using System;
using System.Runtime.CompilerServices;

namespace Evtero.Graphics.Effects
{
	/// <summary>
	/// Effect which is processing matrix modelView which transformed model space to the eye space.
	/// </summary>
	public class ModelView : Effect, IModelView
	{
		public ModelView(RenderSupport renderSupport) : base(renderSupport, IntType, InterfaceMask)
		{
		}

		public static readonly uint InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.ModelViewInterface;
		public static readonly int  IntType       = EffectRegistrator.DefaultEffectRegistrator.ModelViewIntType;

		/// <summary>
		/// Only the ModelView part of this block is ever written here; every other field keeps its
		/// default value.
		/// </summary>
		private Default3DParameters _parameters;

		public override unsafe AbstractProgram Begin(IDeviceContext context, ulong defines)
		{
			Texture diffuseTexture = context.Textures[0];
			// An empty slot 0 adds no bits, leaving just the caller's defines.
			AbstractProgram program = GetProgram(9, (diffuseTexture != null ? diffuseTexture.ProgramDefines : 0) | defines);

			fixed (Default3DParameters* parametersPtr = &_parameters)
				context.SetData(program, Unsafe.SizeOf<Default3DParameters>(), new IntPtr(parametersPtr));

			return program;
		}

		public override void End(IDeviceContext context)
		{
		}

		public override bool Equals(Effect other)
		{
			ModelView modelView = other as ModelView;
			return modelView != null && modelView == this;
		}

		public void SetModelView(ref Matrix4D model, ref Matrix4D view)
		{
			Matrix4D.Multiply4X3(ref model, ref view, out _parameters.MveParameters.ModelView);
		}
	}
}
