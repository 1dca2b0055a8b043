/*
 * Builds the "+1" scatter sequence. It finds the stopped reel entities at the given icon positions
 * and works out their on-screen centres. It reckons the new free-spin count as the footer value
 * plus the number of icons. The sequence then plays the sound and starts the entity animations,
 * runs the plus-one start and fly steps, writes the count, runs the stop step, and finally stops
 * the sound and the entity animations. Initialise must be called before BuildAnimation.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Entities;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;
using SceneObject = Evtero.Scene.V2.SceneObject;
using SoundPlayerSceneObject = Evtero.Scene.V2.SoundPlayerSceneObject;

namespace ZALVETIA.Machines.Slot.Slot.Slot102
{
	internal class MoonlightSantaScatterAnimation
	{
		private readonly FooterComponent _footerComponent;
		private readonly PlusOneScatterAnimation _plusOneAnimation;

		private LoadContext _context;
		private SceneObject _iconHolder;
		private SoundPlayerSceneObject _plusOneSound;
		private BitmapTextNode _freeSpinsText;

		public MoonlightSantaScatterAnimation(FooterComponent footerComponent,
											  PlusOneScatterAnimation plusOneAnimation)
		{
			_plusOneAnimation = plusOneAnimation;
			_footerComponent = footerComponent;
		}

		/// <summary>
		/// This property goes through _context, so it works only after Initialise.
		/// </summary>
		private ReelsEngine.ReelEngine ReelEngine
		{
			get { return _context.GameEnvironment.ReelEngine; }
		}

		public void Initialise(LoadContext context)
		{
			this._context = context;
			_iconHolder = _context.Scene.FindById<SceneObject>("icons_holder");
			_freeSpinsText = _footerComponent.Footer.SlotFooter.FreeSpinsText;
			// The sound is the first child of "plus_one_sound". The cast gives null if that child
			// is not a sound player.
			_plusOneSound = _context.SoundsScene.FindById<SceneObject>("plus_one_sound").Children[0] as SoundPlayerSceneObject;
			_plusOneAnimation.Load(context);
		}

		public AbstractIntervalAction BuildAnimation(List<IconIndex> icons)
		{
			// Positions with no stopped entity are dropped, so there may be fewer entities than
			// icons.
			var entities = icons.Select(icon => ReelEngine.GetStopedEntity(icon.Reel, icon.Line))
				.Where(entity => entity != null)
				.ToList();
			var positions = entities.Select(GetPosition).ToList();
			// The count is fixed when the plan is built and adds icons.Count, not the number of
			// entities found. With footer text "5" and 3 icons it is 8. int.Parse throws if the
			// text is not an integer.
			int freeSpinsCount = int.Parse(_freeSpinsText.TextLineRenderer.Text) + icons.Count;
			return new SequenceInterval(new List<AbstractIntervalAction>()
			{
				new FuncIntervalAction(() =>
				{
					_plusOneSound.Play();
					foreach (Entity entity in entities)
					{
						ReelEngine.StartAnimation(entity, string.Empty, null);
					}
				}, true),
				_plusOneAnimation.BuildStartAnimation(positions),
				_plusOneAnimation.BuildFlyAnimation(),
				new FuncIntervalAction(() =>
				{
					// The footer updates only after the fly animation has finished.
					_freeSpinsText.TextRenderer.Text = freeSpinsCount.ToString();
				}, true),
				_plusOneAnimation.BuildStopAnimation(),
				new FuncIntervalAction(() =>
				{
					_plusOneSound.Stop();
					foreach (Entity entity in entities)
					{
						ReelEngine.StopAnimation(entity, string.Empty);
					}
				}, true)
			});
		}

		private Evtero.Vector2D GetPosition(Entity entity)
		{
			var symbolSize = _context.GameEnvironment.ReelConfig.SymbolSize;
			var localPosition = entity.Get<Evtero.Vector2D>(ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.Position));
			// Adds the holder's world position, the entity's local position and half the symbol
			// size to get the symbol centre. With holder (100,50), local (0,200) and symbol size
			// (120,120) the result is (160,310).
			return _iconHolder.TransformModel.WorldTransform.Position + localPosition + Evtero.Vector2D.Divide(symbolSize, 2);
		}
	}
}
