/*
 * Base for the light effects. SetMaterial copies a material's colors into the shared Parameters
 * block, with ambient scaled by a scene ambient color. Begin turns the material's textures and
 * specular color into program define bits, binds the textures to slots 0, 5 and 6, picks program
 * 10 and uploads the whole Parameters struct. End clears the same three slots. SetMaterial has to
 * run before Begin, because Begin reads _material.
 */
using System;
using System.Runtime.CompilerServices;

namespace Evtero.Graphics.Effects
{
	/// <summary>
	/// Abstract class for lighted objects.
	/// </summary>
	public abstract unsafe class AbstractLight : Effect
	{
		private Material _material;
		/// <summary>
		/// Filled partly by SetMaterial and partly by each subclass's SetParameters, then sent to
		/// the program as raw bytes by Begin.
		/// </summary>
		protected Default3DParameters Parameters;

		protected AbstractLight(RenderSupport renderSupport, int intType, uint interfaceMask) : base(renderSupport, intType, interfaceMask)
		{
		}

		/// <summary>
		/// Simple light material, but with ambient light which is usually standard in games.
		/// </summary>
		/// <param name="material">Light material</param>
		/// <param name="ambient">Ambient color</param>
		public void SetMaterial(Material material, ref ColorF ambient)
		{
			_material = material;
			Parameters.Material.DiffuseColor  = _material.Parameters.DiffuseColor;
			Parameters.Material.SpecularColor = _material.Parameters.SpecularColor;
			Parameters.Material.Shininess     = _material.Parameters.Shininess;
			// Only ambient is combined rather than copied: the material's ambient color is merged
			// with the scene ambient through ColorF.Multiply.
			ColorF.Multiply(ref material.Parameters.AmbientColor, ref ambient, out Parameters.Material.AmbientColor);
		}

		public override AbstractProgram Begin(IDeviceContext context, ulong defines)
		{
			// add possible definitions
			if (_material.DiffuseTexture != null)
				defines |= _material.DiffuseTexture.ProgramDefines;
			// The specular define bit is added only for a non-black specular color, and the
			// specular texture bit is added only together with it.
			if (!Parameters.Material.SpecularColor.Equals(ColorF.Black))
			{
				defines |= 16384ul;
				if (_material.SpecularColorTexture != null)
					defines |= 65536ul;
			}
			if (_material.NormalTexture != null)
				defines |= 32768ul;

			// bind textures
			Texture[] textures = context.Textures;
			textures[0] = _material.DiffuseTexture;
			textures[5] = _material.NormalTexture;
			textures[6] = _material.SpecularColorTexture;

			// bind program
			AbstractProgram program = GetProgram(10, defines);

			// The struct is pinned so its address stays fixed while SetData reads its bytes.
			fixed (Default3DParameters* parametersPtr = &Parameters)
				context.SetData(program, Unsafe.SizeOf<Default3DParameters>(), new IntPtr(parametersPtr));

			return program;
		}

		public override void End(IDeviceContext context)
		{
			// unbind textures
			Texture[] textures = context.Textures;
			textures[0] = null;
			textures[5] = null;
			textures[6] = null;
		}
	}
}
