/*
 * Plays the free-spin multiplier effect: a particle flies from each big wild block on the reels to
 * the footer's win holder, after which the footer shows the win. Initialize turns pays-both-ways
 * on and moves the glow particle node under the win holder, and OnSpin turns pays-both-ways off
 * again. Run does nothing unless there is a winning response with a multiplier above 1 and no auto
 * spins. Otherwise it finds the big wild blocks, builds their animated objects and starts one
 * animation sequence per object. Each sequence takes a reference on the caller's awaiter and
 * releases it once the win is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Common.UI;
using ZALVETIA.Machines.Slot.Footer;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Utils;
using ReelsEngine;
using Slots.Common.API.Model.Machine;
using GameComponentExtensions = ReelsEngine.V2ToV3Migration.GameComponentExtensions;

namespace ZALVETIA.Machines.Slot.Slot.Slot67
{
	internal class Slot67MultiplierComponent : Slot67BigIconAnimationComponent
	{
		Slot67ReelsGame _slot67ReelsGame;
		/// <summary>
		/// Flight time in milliseconds for the particle's move to the win holder.
		/// </summary>
		readonly int _flyingObjectTime = 600;
		List<BigIconData> _bigWildsIconsData = new List<BigIconData>();
		List<ControlNode> _wildAnimatedObjects = new List<ControlNode>();

		FooterComponent _footer;
		AbstractNode _flyingObject;
		ControlNode _winHolderBridge;
		ActionActivator _flyingObjActivator;
		Awaiter<bool> _animAwaiter;
		int _freeSpinsMultiplier;
		long _winAmount;

		public Slot67MultiplierComponent(FooterComponent footer, string scenePathPattern)
			: base(scenePathPattern)
		{
			_footer = footer;
		}

		public override void Initialize()
		{
			base.Initialize();

			if (_footer != null)
			{
				_footer.Footer.SetPaysBothWaysEnable(true);

				//get fly object from scene object
				_flyingObject = GameComponentExtensions.FindById<AbstractNode>(_gameScene, "glow_particle");

				//remove from parent and add to win holder
				(_flyingObject.Parent as ContainerNode).RemoveChild(_flyingObject, ComponentRemoveMode.Delayed);
				
				// From here on the particle is a child of the win holder, and
				// SetFlyingObjectPosition converts into that holder's local space.
				_winHolderBridge = _footer.Footer.SlotFooter.WinHolder;
				_winHolderBridge.AddChild(_flyingObject);
			}
		}

		public override void Deinitialize()
		{
			base.Deinitialize();
			_winHolderBridge?.Dispose();
			_winHolderBridge = null;
		}

		public override void Load(ZALVETIA.Machines.Slot.SlotCommon.LoadContext context)
		{
			base.Load(context);
			_slot67ReelsGame = _reelsGame as Slot67ReelsGame;
		}

		public override void Unload(ZALVETIA.Machines.Slot.SlotCommon.LoadContext context)
		{
			if (_flyingObjActivator != null)
			{
				_flyingObjActivator.Stop();
			}

			base.Unload(context);
		}

		protected override void OnSpin()
		{
			_footer.Footer.SetPaysBothWaysEnable(false, true);
			base.OnSpin();
		}

		public override void Run(Awaiter<bool> awaiter = null)
		{
			if (_responseWrapper == null)
			{
				return;
			}

			// No win lines, a multiplier of 1 or less, or a zero win means there is nothing to
			// show.
			if (SpinResult.winLines.Count == 0 || SpinResult.freeSpinsMultiplier <= 1 || SpinResult.winAmount == 0)
			{
				return;
			}

			// While auto spins remain, the effect is skipped.
			if (_slot67ReelsGame != null && _slot67ReelsGame.GetAutoSpinsCount() > 0)
			{
				return;
			}

			_winAmount = SpinResult.winAmount;
			_freeSpinsMultiplier = (int) SpinResult.freeSpinsMultiplier;
			FindBigIcons(SpinResult.viewReels, SpinResult.winLines);
			BuildSpecialObjects(_bigWildsIconsData, _wildAnimatedObjects);

			// Each sequence calls AddRef on this awaiter and Release in its last step, so the
			// count stays balanced per sequence.
			_animAwaiter = awaiter;

			for (int i = 0; i < _wildAnimatedObjects.Count; i++)
			{
				SetFlyingObjectPosition(_wildAnimatedObjects[i], _bigWildsIconsData[i]);

				CreateAnimationSequence(_wildAnimatedObjects[i]);
				
				if (_flyingObjActivator != null)
				{
					_flyingObjActivator.Start();
				}
			}
		}

		void SetFlyingObjectPosition(AbstractNode animObject, BigIconData iconData)
		{
			// Sums the object's local position, the big icon anchor's world position and half the
			// block's extent; with Size 2 and an icon width of 100, the particle starts 100 to the
			// right of the block origin. The sum is then converted into win holder local space.
			var position = new Vector2D(animObject.TransformModel.Position.X + _bigIconAnimationPosition.TransformModel.WorldTransform.Position.X + iconData.Size * _iconSize.X/2, animObject.TransformModel.Position.Y + _bigIconAnimationPosition.TransformModel.WorldTransform.Position.Y + iconData.Size * _iconSize.Y/2);
			_flyingObject.TransformModel.Position = _footer.Footer.SlotFooter.WinHolder.CalculateWorldToLocal(position);
		}

		void CreateAnimationSequence(ControlNode animObject)
		{
			List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();
			// The play state's enter duration sets how long the icon animation step lasts.
			var animFresh = animObject.StateMachine.FindStateById<AbstractState>("play");
			_animAwaiter.AddRef();
			AbstractIntervalAction showIconAnimAction = new TimedIntervalAction(new FuncIntervalAction(() =>
			{
				animObject.StateMachine.SendEvent(new ParamEvent<string>("play"));
			}), animFresh.EnterAction.DurationInMilliseconds);

			actions.Add(showIconAnimAction);

			// A 100 ms step raises the particle's draw order to 100 and starts its anim state
			// before it moves.
			AbstractIntervalAction setRightDrawOrder = new TimedIntervalAction(new FuncIntervalAction(() =>
			{
				_flyingObject.DrawOrder = 100;
				_flyingObject.PostStateMachineEventAsync("anim");
			}), 100);
			actions.Add(setRightDrawOrder);
			List<AbstractIntervalAction> moveSequence = actions;
			// Linear interpolation: at c = 0.5 the value lies halfway between a and b.
			moveSequence.Add(new MoveToObjectV3(_flyingObject, _winHolderBridge) {DurationInMilliseconds = (float)_flyingObjectTime}.WithInterpolateFunction((a, b, c)=> { return a + (b - a) * c; }));
			// The last step resets the particle, shows the stored win in the footer and releases
			// the awaiter reference taken above.
			actions.Add(new FuncIntervalAction(() =>
			{
				_flyingObject.PostStateMachineEventAsync("default");
				_footer.Footer.SetWin(_winAmount, 0L);
				
				_animAwaiter.Release();
			}));

			var sequence = new SequenceInterval(actions);
			_flyingObjActivator = new ActionActivator(_scene.Game.FramePulse, sequence);
			// Clearing the field when the sequence finishes means Unload stops only a sequence
			// that is still running.
			_flyingObjActivator.Action.Done += () => _flyingObjActivator = null;
		}

		/// <summary>
		/// Fills the pattern with the multiplier twice and the block size twice; multiplier 3 and
		/// size 2 give the arguments 3, 3, 2, 2.
		/// </summary>
		protected override string BuildScenePath(BigIconData data)
		{
			return string.Format(_scenePathPattern, _freeSpinsMultiplier, _freeSpinsMultiplier, data.Size, data.Size);
		}

		protected override void FindBigIcons(List<List<int>> viewReels, List<WinLineResult> winLines)
		{
			if (viewReels == null)
				return;

			_wildAnimatedObjects.Clear();
			_bigWildsIconsData.Clear();

			var reelsCount = viewReels.Count;
			var linesCount = viewReels[0].Count;
			for (var reelIndex = 0; reelIndex < reelsCount; reelIndex++)
			{
				for (var lineIndex = 0; lineIndex < linesCount; lineIndex++)
				{
					if (_specialIcons.Contains(viewReels[reelIndex][lineIndex]))
					{
						var iconData = new BigIconData();
						iconData.Id = viewReels[reelIndex][lineIndex];
						iconData.Reel = lineIndex;
						iconData.Size = 1;
						var runEnded = false;
						for (int j = reelIndex; j < reelsCount; j++)
						{
							if (!runEnded)
							{
								for (int k = lineIndex + 1; k < linesCount; k++)
								{
									if (iconData.Id == viewReels[j][k])
									{
										iconData.Size++;
									}
									else
									{
										runEnded = true;
										iconData.Line = j;

										break;
									}
								}
							}
							
							if (iconData.Id != viewReels[j][lineIndex])
							{
								iconData.Line = j - iconData.Size;
								reelIndex = j - 1;
								break;
							}
						}
						lineIndex += iconData.Size;
						// A block is kept only if its start is not negative, it fits within the
						// reel count, and no equal entry is stored yet.
						if ((iconData.Line >= 0) && (iconData.Line + iconData.Size <= reelsCount) && !_bigWildsIconsData.Contains(iconData))
						{
							_bigWildsIconsData.Add(iconData);

							return;
						}
					}
				}
			}
		}
	}
}
