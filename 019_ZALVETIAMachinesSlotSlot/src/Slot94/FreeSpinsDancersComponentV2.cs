/*
 * Shows the free-spins wild for icon 13 on the last reel using Evtero.Scene.V2 scene objects.
 * IsNeedRun stores the stopped reel, and AppearDancer later derives from it both the animation
 * state and the cell where the long icon begins. The sequence is anticipation, then a show dancer
 * moved under the last reel's point, then the base dancer logic, then the reference object made
 * visible. The awaiter stays referenced for the whole sequence.
 */
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared;
using Evtero.Components;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot94
{
	[System.Obsolete("Deprecated. Need delete when 116 slot converted to v3")]
	public class FreeSpinsDancersComponentV2 : CabaretRougeBaseDancersComponentV2
	{
		private System.Collections.Generic.List<int> _reel;

		private SceneObject _showDancer;
		private SceneObject _wildAppear;
		private SoundPlayerSceneObject _wildAppearSound;
		private SoundPlayerSceneObject _transformSound;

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
			_showDancer = _scene.FindById<SceneObject>("wild_show");
			// The show dancer is removed from its scene without its state and attached to the last
			// reel's point, and it stays invisible between appearances.
			_scene.RemoveChild(_showDancer, ComponentRemoveMode.WithoutState);

			var iconsHolder = _slotScene.FindById<SceneObject>("icons_holder");
			_wildAppear = _slotScene.FindById<SceneObject>("wild_anticipation_reel4");
			
			// Нужно выводить девочку и на рекурсии и во фриспинах, поэтому вешаем ее в более высокий соседний контейнер
			_showDancer.DrawOrder = iconsHolder.DrawOrder + 1;

			_reelsPoints[_slotParams.SlotColumns-1].AddChild(_showDancer);
			Utils.SetVisibility(_showDancer, false);
			
			// Звуки для анимации
			{
				// Дерево girl_stop
				var tmpNode = _slotScene.FindById<SceneObject>("girl_stop");
				_wildAppearSound = tmpNode.Children[0] as SoundPlayerSceneObject;

				// Дерево girl_show
				tmpNode = _slotScene.FindById<SceneObject>("girl_show");
				_transformSound = tmpNode.Children[0] as SoundPlayerSceneObject;
			}
		}
		
		public override void Initialize()
		{
			base.Initialize();
			AddAnimation(GameStateMachine.FreeSpinToMakeRequest);
		}
	
		protected override bool IsNeedRun(System.Collections.Generic.List<int> lastReel)
		{
			// The cached reel is what AppearDancer works from, so this call must come first for
			// the same reel.
			_reel = lastReel;
			return lastReel.Any(icon => icon == IconIndex);
		}

		protected override async Task AppearDancer(Awaiter<bool> awaiter)
		{
			awaiter.AddRef();
			
			bool reverseReel = _reel[0] == IconIndex;
			int count = -1; //Первый в реле не учитывается в количестве
			count += _reel.Count(t => t == IconIndex);
			
			// Worked cases for a four-cell reel: [13,13,5,6] yields count 1, a reversed reel, and
			// "down1"; [5,6,13,13] yields "up1"; a reel filled with 13 yields count 3, which
			// equals Count - 1 and selects the static state.
			string state = count == _reel.Count - 1 ? 
				STATIC_PATTERN : 
				(reverseReel ? "down" : "up") + (count);

			//Находим позицию истинного начала иконки.
			int position = FindRowPosition(_reel, IconIndex, 4);
			var anticipationCell = _reelEngine.GetStopedEntity(_slotParams.SlotColumns-1, position);

			_wildAppearSound.Play();
			await ShowWildAnticipation(state);
			// The cell's draw index changes only once anticipation has completed, and a missing
			// cell is ignored.
			anticipationCell?.Set(_drawIdx, -1);
			Utils.SetVisibility(_showDancer, true);

			_transformSound.Play();
			// A static state is posted and not awaited; animated states run to completion before
			// the reset to default and hiding.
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
		/// Returns the first matching index when the reel does not begin with the icon. When it
		/// does, all matches are counted and the start is count minus length, for example -2 for
		/// [13,13,5,6] with length 4, which places the start above the view. A reel consisting only
		/// of the icon returns 0.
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
			// Applies icon 12, not this component's IconIndex 13.
			if (IsFinishRespin)
			{
				ClearAndApplyShift(12, 0);
			}
		}
	}
}
