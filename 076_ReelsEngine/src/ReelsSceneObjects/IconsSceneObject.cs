/*
 * Two render objects draw a list of icon entries that other code fills each frame: IconsNode
 * derives from AbstractNode, and IconsSceneObject derives from SceneObject and draws in DrawSelf.
 * On each draw both objects sort the list in place if a comparer is set. They copy each entry's
 * position into its icon's transform, update the icon against this object's transform (passing the
 * color correction model to scene-object icons), and then draw it. Entries with a null icon are
 * skipped. On deinitialization each object deinitializes every icon still in its list.
 */
using Evtero;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using System.Collections.Generic;

namespace ReelsEngine.ReelsSceneObjects
{
	public class IconsNode : AbstractNode, IReelsIconsObject
	{
		public IconsNode(Game game) : this(game, null)
		{
		}

		public IconsNode(Game game, IComparer<IconsInfo> iconDrawOrderComparer) : base(game)
		{
			imageModel = new ColorCorrectionModel();
			imageModel.CalculateWorldParams();
			DrawableIcons = new List<IconsInfo>();
			// Uses the comparer passed in, or IconComparer when none is given.
			IconDrawOrderComparer = iconDrawOrderComparer ?? new IconComparer();
		}
		public List<IconsInfo> DrawableIcons { get; set; }
		public IComparer<IconsInfo> IconDrawOrderComparer { get; set; }
		public GameComponent GameComponent => this;
		protected ColorCorrectionModel imageModel;

		public override void Draw(RenderContext renderContext)
		{
			if (DrawableIcons != null)
			{
				if (IconDrawOrderComparer != null)
				{
					// Sorting reorders DrawableIcons itself, so after a draw the list is left in
					// draw order.
					DrawableIcons.Sort(IconDrawOrderComparer);
				}

				int iconCount = DrawableIcons.Count;
				for (int i = 0; i < iconCount; ++i)
				{
					GameComponent icon = DrawableIcons[i].Icon;
					if (icon == null)
						continue;
					// The position is written before the update below so the icon computes its
					// world transform from this frame's position.
					icon.GetTransformModel().Position = DrawableIcons[i].Position;

					// Scene-object icons also receive the color correction model, while container
					// nodes below are updated without it.
					if (icon is Evtero.Scene.V2.SceneObject container)
						container.Update(Game.GameTime, TransformModel, imageModel, AbstractNode.EmptyModelCollection);

					if (icon is Evtero.Scene.V3.ContainerNode)
						((Evtero.Scene.V3.AbstractNode)icon).Update(Game.GameTime, TransformModel, AbstractNode.EmptyModelCollection);

					icon.Draw(renderContext);
				}
			}
		}

		protected override void OnDeinitialize()
		{
			base.OnDeinitialize();
			int iconCount = DrawableIcons.Count;
			for (int i = 0; i < iconCount; ++i)
			{
				GameComponent icon = DrawableIcons[i].Icon;
				if (icon != null)
					icon.Deinitialize();
			}
		}
	}

	public class IconsSceneObject : SceneObject, IReelsIconsObject
	{
		public IconsSceneObject(Game game) : base(game)
		{
			imageModel = new ColorCorrectionModel();
			imageModel.CalculateWorldParams();
			DrawableIcons = new List<IconsInfo>();
		}
		public List<IconsInfo> DrawableIcons { get; set; }
		/// <summary>
		/// Nothing in this class assigns a comparer, so entries are drawn in list order unless one
		/// is set from outside.
		/// </summary>
		public IComparer<IconsInfo> IconDrawOrderComparer { get; set; }
		public GameComponent GameComponent => this;
		protected ColorCorrectionModel imageModel;

		protected override void DrawSelf(RenderContext renderContext)
		{
			if (DrawableIcons != null)
			{
				if (IconDrawOrderComparer != null)
				{
					DrawableIcons.Sort(IconDrawOrderComparer);
				}

				int iconCount = DrawableIcons.Count;
				for (int i = 0; i < iconCount; ++i)
				{
					GameComponent icon = DrawableIcons[i].Icon;
					if (icon == null)
						continue;
					icon.GetTransformModel().Position = DrawableIcons[i].Position;

					if (icon is SceneObject container)
						container.Update(Game.GameTime, TransformModel, imageModel, SceneObject.EmptyModelCollection);

					if (icon is ContainerNode)
						((AbstractNode)icon).Update(Game.GameTime, TransformModel, SceneObject.EmptyModelCollection);

					icon.Draw(renderContext);
				}
			}
		}

		protected override void OnDeinitialize()
		{
			base.OnDeinitialize();
			int iconCount = DrawableIcons.Count;
			for ( int i = 0; i < iconCount; ++i )
			{
				GameComponent icon = DrawableIcons[i].Icon;
				if (icon != null)
					icon.Deinitialize();
			}
		}
	}
}
