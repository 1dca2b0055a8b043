/*
 * Defines a slot machine that loads its lines from "slot/lines_config35.json" and, on Init, hides
 * the two "framefree" sprites. It also builds the anticipation effect: every reel frame
 * placeholder gets eight hidden light sprites, split into two groups driven by two shine tweens.
 * Each reel loops the first group as one parallel pass, then the second group. The list of
 * per-reel loops goes only to the anticipation item for index 0; every other index gets null.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Resource.Scene.V1;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Scene.V2;
using Evtero.Video;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API;
using Slots.Common.API.Model.Machine;
using System.Collections.Generic;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.VideoSlot.VideoSlot;

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
    using Slot = ZALVETIA.Machines.VideoSlot.VideoSlot.Slot;

    public class Slot14 : SlotCustomLines
	{
	    private const int BONUS_ICON_ID = 0;

        public Slot14(SlotsGame game, IContentManager commonContentManager, IDispatcher dispatcher) : base(game, commonContentManager, "slot/lines_config35.json", dispatcher)
		{
		}

		public override void Init(string packageName, int gameSubTypeId)
		{
			base.Init(packageName, gameSubTypeId);

		    Scene.FindById<SceneObject>("framefree1.sprite").Visible = false;
		    Scene.FindById<SceneObject>("framefree2.sprite").Visible = false;
		}

	    protected override Dictionary<int, AnticipationItem> InitAnticipator(SceneObject scene, IContentManager cm)
	    {
	        var game = m_game;
	        // Holds one looping light animation per reel, in reel order, and is handed to the
	        // anticipation item for index 0.
	        var animators = new List<AbstractAction>(Slot.ReelsCount);

	        var animationLight1 = cm.Load<Animation[]>("slot/shine1.tween")[0];
	        var animationLight2 = cm.Load<Animation[]>("slot/shine2.tween")[0];

	        var actionBuilder = new ActionBuilder();

	        // Reels are numbered from 1 so that the placeholder id "frame" + i + ".placeholder"
	        // matches the scene.
	        for (int i = 1; i <= Slot.ReelsCount; i++)
	        {
	            bool isLast = i == Slot.ReelsCount;
	            // Picks the sprite set: reel 1 and reels 5 and above use their own number, and
	            // every reel in between shares set 2. For example, reel 3 loads
	            // "slot/_i_frame23.spr" and onward, while reel 5 loads "slot/_i_frame53.spr".
	            int camNum = i <= 1 || i >= 5 ? i : 2;
	            var holder = scene.FindById<SceneObject>("frame" + i + ".placeholder");
	            // The two lists alternate: sprites ending in odd digits animate with the first
	            // shine and join lights1, and even ones use the second shine and join lights2.
	            var lights1 = new List<AbstractIntervalAction>(4);
	            var lights2 = new List<AbstractIntervalAction>(4);
	            AbstractIntervalAction action;

                holder.AddChild(InitLightsSprite("slot/_i_frame" + camNum + "3.spr", 0, animationLight1, actionBuilder,
	                out action,
	                game, cm));
	            lights1.Add(action);
	            holder.AddChild(InitLightsSprite("slot/_i_frame" + camNum + "4.spr", 0, animationLight2, actionBuilder,
	                out action,
	                game, cm));
	            lights2.Add(action);

	            // Only the last reel passes isLast, so its bottom pair is centred horizontally
	            // instead of right-aligned.
	            holder.AddChild(InitLightsSprite("slot/_i_frame" + camNum + "1.spr", 1, animationLight1,
	                actionBuilder, out action, game, cm, isLast));
	            lights1.Add(action);
	            holder.AddChild(InitLightsSprite("slot/_i_frame" + camNum + "2.spr", 1, animationLight2,
	                actionBuilder, out action, game, cm, isLast));
	            lights2.Add(action);

	            holder.AddChild(InitLightsSprite("slot/_i_frame" + camNum + "5.spr", 2, animationLight1,
	                actionBuilder, out action, game, cm));
	            lights1.Add(action);
	            holder.AddChild(InitLightsSprite("slot/_i_frame" + camNum + "6.spr", 2, animationLight2,
	                actionBuilder, out action, game, cm));
	            lights2.Add(action);

	            var sprite = InitLightsSprite("slot/_i_frame" + camNum + "7.spr", 3, animationLight1,
	                actionBuilder, out action, game, cm);
	            holder.AddChild(sprite);
	            lights1.Add(action);
	            // Moves the sprite so its right edge meets the placeholder's right edge, for X =
	            // parent width - sprite width. This reads Parent, so it must come after AddChild.
	            sprite.TransformModel.Position = new Vector2D(sprite.Parent.Size.Width - sprite.Size.Width,
	                sprite.TransformModel.Position.Y);

	            sprite = InitLightsSprite("slot/_i_frame" + camNum + "8.spr", 3, animationLight2,
	                actionBuilder, out action, game, cm);
	            holder.AddChild(sprite);
	            sprite.TransformModel.Position = new Vector2D(sprite.Parent.Size.Width - sprite.Size.Width,
	                sprite.TransformModel.Position.Y);
	            lights2.Add(action);

                // The two groups flash in turn: all of lights1 together, then all of lights2,
                // repeated without end.
                animators.Add(new RepeatInterval(new SequenceInterval(
                    new ParallelInterval(lights1),
                    new ParallelInterval(lights2)
                )));
	        }

	        var dictionary = new Dictionary<int, AnticipationItem>();

	        foreach (var anticipationIndex in AnticipationIndexes)
	        {
	            // Each index in AnticipationIndexes must be distinct, because Dictionary.Add
	            // throws on a duplicate key.
	            dictionary.Add(anticipationIndex,
	                new AnticipationItem(Configuration, game, cm, scene, anticipationIndex, 5,
	                    anticipationIndex == 0 ? animators : null));
	        }

	        return dictionary;
	    }

	    /// <summary>
	    /// Creates a light sprite sized to its current frame and aligned by code: 0 is left-top, 1
	    /// is bottom and right (or centre when oddHAlignment is set), 2 is left-centre, and 3 is
	    /// right-centre. Any other code keeps the renderer's default alignment. The sprite is built
	    /// hidden and its tween action is returned through the out parameter.
	    /// </summary>
	    private SpriteSceneObject InitLightsSprite(string name, int alignment, Animation anim, ActionBuilder actionBuilder, out AbstractIntervalAction action, SlotsGame game, IContentManager cm, bool oddHAlignment = false)
	    {
	        var spr = new SpriteSceneObject(game, cm) {SpriteName = name};
	        spr.Initialize();
	        // Size comes from the dimension of the frame the renderer currently shows, so
	        // Initialize must run first to load the frame sheet.
	        var size = spr.SpriteRenderer.SpriteFrameSheet.FrameArray[spr.SpriteRenderer.Frame].Dimension;
	        spr.Size = new Size(size.Width, size.Height);
	        switch (alignment)
	        {
                case 0:
	                spr.SpriteRenderer.HorizontalAlignment = Evtero.Renderers.HAlignment.LEFT;
	                spr.SpriteRenderer.VerticalAlignment = Evtero.Renderers.VAlignment.TOP;
                    break;
                case 1:
	                spr.SpriteRenderer.HorizontalAlignment = oddHAlignment
	                    ? Evtero.Renderers.HAlignment.CENTER
	                    : Evtero.Renderers.HAlignment.RIGHT;
	                spr.SpriteRenderer.VerticalAlignment = Evtero.Renderers.VAlignment.BOTTOM;
	                break;
                case 2:
	                spr.SpriteRenderer.HorizontalAlignment = Evtero.Renderers.HAlignment.LEFT;
	                spr.SpriteRenderer.VerticalAlignment = Evtero.Renderers.VAlignment.Center;
	                break;
                case 3:
	                spr.SpriteRenderer.HorizontalAlignment = Evtero.Renderers.HAlignment.RIGHT;
	                spr.SpriteRenderer.VerticalAlignment = Evtero.Renderers.VAlignment.Center;
	                break;
	        }
	        spr.SetVisibility(false);
	        action = actionBuilder.BuildAction(spr, anim);
	        // Visibility follows the action: the sprite shows when its tween begins and hides
	        // again when the tween is done. Outside the anticipation loop, no light stays on
	        // screen.
	        action.Beginning += () => spr.SetVisibility(true);
	        action.Done += () => spr.SetVisibility(false);
	        return spr;
	    }
    }
}
