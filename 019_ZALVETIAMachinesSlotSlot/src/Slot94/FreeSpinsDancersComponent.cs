/*
 * Plays the free-spins wild appearance for icon 13 on the last reel. IsNeedRun caches the stopped
 * reel, and AppearDancer picks an animation state and a start cell from it. AppearDancer then
 * plays anticipation and a reparented show dancer, runs the base dancer logic and shows the
 * reference object, holding the awaiter throughout.
 */
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared;
using Evtero.Components;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot94
{
	public class FreeSpinsDancersComponent : CabaretRougeBaseDancersComponent
	{
		private System.Collections.Generic.List<int> _reel;

		private AbstractNode _showDancer;
		private AbstractNode _wildAppear;
		private SoundPlayerNode _wildAppearSound;
		private SoundPlayerNode _transformSound;

		protected override int PathIndex => 2;
		protected override int IconIndex => 13;
		
		public override void Subscribe()
		{
			base.Subscribe();
			GameStateMachine.EndOfFreeSpins.Exited += ChangeFreeSpinIcon;
			GameStateMachine.FreeSpinToMakeRequest.Triggered += ToMakeRequestOnTriggered;
		}

		public override void Unsubscribe()
		{
			base.Unsubscribe();
			if (GameStateMachine != null)
			{
				GameStateMachine.EndOfFreeSpins.Exited -= ChangeFreeSpinIcon;
				GameStateMachine.FreeSpinToMakeRequest.Triggered -= ToMakeRequestOnTriggered;
			}
		}
		
		public override void ProcessEnvironment()
		{
			base.ProcessEnvironment();
			_showDancer = _scene.FindById<AbstractNode>("wild_show");
			// The show dancer is detached without its state and re-added under the last reel's
			// point, where it stays hidden until an appearance plays.
			_scene.RemoveChild(_showDancer, ComponentRemoveMode.WithoutState);

			var iconsHolder = _slotScene.FindById<AbstractNode>("icons_holder");
			_wildAppear = _slotScene.FindById<AbstractNode>("wild_anticipation_reel4");
			
			// Нужно выводить девочку и на рекурсии и во фриспинах, поэтому вешаем ее в более высокий соседний контейнер
			_showDancer.DrawOrder = iconsHolder.DrawOrder + 1;

			_reelsPoints[_slotParams.SlotColumns-1].AddChild(_showDancer);
			Utils.SetVisibility(_showDancer, false);
			
			// Звуки для анимации
			{
				// Дерево girl_stop
				var tmpNode = _slotScene.FindById<AbstractNode>("girl_stop");
				_wildAppearSound = tmpNode.Children[0] as SoundPlayerNode;

				// Дерево girl_show
				tmpNode = _slotScene.FindById<AbstractNode>("girl_show");
				_transformSound = tmpNode.Children[0] as SoundPlayerNode;
			}
		}
		
		public override void Initialize()
		{
			base.Initialize();
			AddAnimation(GameStateMachine.FreeSpinToMakeRequest);
		}
	
		protected override bool IsNeedRun(System.Collections.Generic.List<int> lastReel)
		{
			// AppearDancer reads this cached reel, so IsNeedRun must be called for the same reel
			// first.
			_reel = lastReel;
			return lastReel.Any(icon => icon == IconIndex);
		}

		protected override async Task AppearDancer(Awaiter<bool> awaiter)
		{
			awaiter.AddRef();
			
			bool reverseReel = _reel[0] == IconIndex;
			int count = -1;
			count += _reel.Count(t => t == IconIndex);
			
			// With four cells, [13,13,5,6] gives count 1 and "down1", and [5,6,13,13] gives "up1".
			// All four cells as 13 give count 3, which equals Count - 1, so the static state is
			// used.
			string state = count == _reel.Count - 1 ? 
				STATIC_PATTERN : 
				(reverseReel ? "down" : "up") + (count);

			//Находим позицию истинного начала иконки.
			int position = FindRowPosition(_reel, IconIndex, 4);
			var anticipationCell = _reelEngine.GetStopedEntity(_slotParams.SlotColumns-1, position);

			_wildAppearSound.Play();
			await ShowWildAnticipation(state);
			// The stopped cell's draw index is set to -1 only after anticipation finishes, and a
			// null cell is skipped.
			anticipationCell?.Set(_drawIdx, -1);
			Utils.SetVisibility(_showDancer, true);

			_transformSound.Play();
			// The static state is posted without waiting, while animated states are awaited before
			// the dancer resets to default and is hidden.
			if (state == STATIC_PATTERN)
			{
				_showDancer.PostStateMachineEvent(state);
			}
			else
			{
				await _showDancer.PostStateMachineEventAsync(state);
			}
			_showDancer.PostStateMachineEvent(DEFAULT_PATTERN);
			Utils.SetVisibility(_showDancer, false);

			await base.AppearDancer(awaiter);
			
			Utils.SetVisibility(_referenceObject, true);

			awaiter.Release();
		}

		protected virtual async Task ShowWildAnticipation(string state)
		{
			await _wildAppear.PostStateMachineEventAsync(state);
			_wildAppear.PostStateMachineEvent(DEFAULT_PATTERN);
		}

		/// <summary>
		/// If the reel does not start with the icon, the first matching index is returned.
		/// Otherwise the matches are counted and the start is that count minus length. For example,
		/// [13,13,5,6] with length 4 gives -2, above the view, and a reel made only of the icon
		/// gives 0.
		/// </summary>
		private int FindRowPosition(System.Collections.Generic.List<int> reel, int longIconIndex, int length)
		{
			var startReels = 0;
			var reverse = reel[0] == longIconIndex;

			for (int i = 0; i < reel.Count; ++i)
			{
				if (reel[i] == longIconIndex)
				{
					if (reverse)
					{
						startReels++;
					}
					else
					{
						return i;
					}
				}
			}

			if (startReels == reel.Count)
			{
				return 0;
			}

			return startReels - length;
		}
		
		private void ChangeFreeSpinIcon()
		{
			// Uses icon 12 rather than this component's IconIndex 13.
			if (IsFinishRespin)
			{
				ClearAndApplyShift(12, 0);
			}
		}
	}
}
