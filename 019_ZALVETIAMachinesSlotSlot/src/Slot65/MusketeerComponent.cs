/*
 * Shows the musketeer character for the free-spin mode the engine reports, and tracks which one is
 * on screen. Load registers the component for scatter-finished, recovery and end events and keeps
 * the game scene and resource factory. OnGameSceneLoaded finds the musketeer and curtain holder
 * nodes, and Unload unregisters the component and clears all of it. A finished scatter and a
 * recovery both cast the event's free-spin mode id to MusketeerType and load that musketeer's
 * object into the holder, but only the scatter path plays the speak sound. The Aramis mode also
 * loads a feature object into the curtain holder.
 */
using ZALVETIA.Machines.Slot.Components;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Utils;
using static ReelsEngine.EventArgs.FreeSpins;
using Slots.Common;
using Slots.Common.Machines;
using GameComponentExtensions = ReelsEngine.V2ToV3Migration.GameComponentExtensions;

namespace ZALVETIA.Machines.Slot.Slot.Slot65
{
	internal class MusketeerComponent : SlotComponent, IListener<ScatterIsFinished>, IListener<Recovery>, IListener<End>
	{
		GameComponent _gameScene;
		AbstractNode _musketeerHolder;
		AbstractNode _curtainHolder;
		IResourceFactory _resourceFactory;

		public MusketeerType CurrentMusketeer { get; private set; }

		public MusketeerComponent()
		{
			// There is no musketeer until a scatter or recovery event selects one.
			CurrentMusketeer = MusketeerType.None;
		}

		public override void Load(LoadContext context)
		{
			base.Load(context);
			
			// The listener is removed again in Unload, so events arrive only while the component
			// is loaded.
			MachineEnvironment.EventAggregator.AddListener(this);

			_gameScene = context.GameScene;
			_resourceFactory = context.ResourceFactory;
		}

		public override void OnGameSceneLoaded(GameComponent scene)
		{
			// Holders are looked up by id in the loaded scene; if either is missing, AddMusketeer
			// skips attaching that object but still records the mode.
			_musketeerHolder = GameComponentExtensions.FindById<AbstractNode>(scene, MusketeerHelper.MUSKETEER_HOLDER_NAME);
			_curtainHolder = GameComponentExtensions.FindById<AbstractNode>(scene, MusketeerHelper.CURTAIN_HOLDER_NAME);
		}

		public override void Unload(LoadContext context)
		{
			base.Unload(context);

			MachineEnvironment.EventAggregator.RemoveListener(this);

			_gameScene = null;
			_musketeerHolder = null;
			_curtainHolder = null;
			CurrentMusketeer = MusketeerType.None;
		}

		/// <summary>
		/// Maps the mode to a resource path; for example, Porthos gives "slot/porthos.object".
		/// </summary>
		string GetMusketeerPath(MusketeerType id)
		{
			var name = string.Empty;
			switch (id)
			{
				case MusketeerType.Athos:
					name = "athos";
					break;
				case MusketeerType.Porthos:
					name = "porthos";
					break;
				case MusketeerType.Aramis:
					name = "aramis";
					break;

			}
			return string.Format("slot/{0}.object", name);
		}

		void AddMusketeer(MusketeerType id)
		{
			// The mode is recorded before loading, so CurrentMusketeer changes even when the
			// resource or holder is missing.
			CurrentMusketeer = id;
			var sceneObject = _resourceFactory.Load<AbstractNode>(GetMusketeerPath(id));
			if (sceneObject != null && _musketeerHolder != null)
			{
				GameComponentExtensions.AddChild(_musketeerHolder, sceneObject);
				// The show state is posted on the loaded object's container node, not on its root.
				var musketeer = sceneObject.FindById<AbstractNode>(MusketeerHelper.CONTAINER_NAME);
				if (musketeer != null)
				{
					musketeer.PostStateMachineEventAsync(MusketeerHelper.SHOW_STATE_NAME);
				}
			}

			// Only Aramis brings the curtain feature object, which is shown the same way as the
			// musketeer.
			if (id == MusketeerType.Aramis)
			{
				var featureObject = _resourceFactory.Load<AbstractNode>("slot/feature.object");
				if (featureObject != null && _curtainHolder != null)
				{
					GameComponentExtensions.AddChild(_curtainHolder, featureObject);

					var curtain = featureObject.FindById<AbstractNode>(MusketeerHelper.CONTAINER_NAME);
					if (curtain != null)
					{
						curtain.PostStateMachineEventAsync(MusketeerHelper.SHOW_STATE_NAME);
					}
				}
			}
		}

		void PlayMusketeerSound()
		{
			if(_gameScene == null)
				return;

			var speakSound = GameComponentExtensions.FindById<AbstractNode>(_gameScene, MusketeerHelper.SPEAK_SOUND_NAME);
			if(speakSound == null)
				return;

			// Default is posted before speak, so the sound node is set back to its default state
			// ahead of each speak request.
			speakSound.PostStateMachineEventAsync(MusketeerHelper.DEFAULT_STATE_NAME);
			speakSound.PostStateMachineEventAsync(MusketeerHelper.SPEAK_STATE_NAME);
		}

		public void Handle(ScatterIsFinished e)
		{
			AddMusketeer((MusketeerType)e.FreeSpinModeId);
			PlayMusketeerSound();
		}

		public void Handle(Recovery e)
		{
			// Recovery restores the musketeer without playing the speak sound.
			AddMusketeer((MusketeerType)e.FreeSpinModeId);
		}

		public void Handle(End e)
		{
		}

		/// <summary>
		/// Clears the current mode only when the removed type is the one recorded; a removal for
		/// any other type leaves it unchanged.
		/// </summary>
		public void OnMusketeerRemoved(MusketeerType type)
		{
			if(type == CurrentMusketeer)
				CurrentMusketeer = MusketeerType.None;
		}
	}
}
