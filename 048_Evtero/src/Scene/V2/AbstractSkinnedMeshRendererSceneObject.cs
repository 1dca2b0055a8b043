/*
 * Holds an array of bone transform models and, after each base update, copies every bone's world
 * transform into a parallel array that subclasses hand to the mesh renderer when drawing. Setting
 * BoneModels sizes that copy array to match.
 */
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Renderers;

namespace Evtero.Scene.V2
{
	public abstract class AbstractSkinnedMeshRendererSceneObject : SceneObject
	{
		private TransformModel[] _boneModels;
		protected TransformOrigin2D[] BoneTransforms;
		public readonly AbstractMeshRenderer Renderer;

		protected AbstractSkinnedMeshRendererSceneObject(Game game, AbstractMeshRenderer renderer) : base(game)
		{
			Renderer = renderer;
		}

		public TransformModel[] BoneModels
		{
			get { return _boneModels; }
			set
			{
				_boneModels = value;
				BoneTransforms = new TransformOrigin2D[value.Length];
			}
		}

		public override void Update(GameTime time, TransformModel transformModel, ColorCorrectionModel colorCorrection, AbstractModel[] customModels)
		{
			base.Update(time, transformModel, colorCorrection, customModels);

			// BoneModels must be assigned before the first Update; until then BoneTransforms is
			// null.
			for (int i = 0; i < BoneTransforms.Length; i++)
			{
				ref readonly var transform = ref _boneModels[i].WorldTransform;
				BoneTransforms[i] = transform;
			}
		}
	}
}
