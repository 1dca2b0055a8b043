/*
 * Adapts the sound player components of both scene versions to one ISoundPlayerWrapper.
 * ToSoundWrapper tests the component's type and builds the wrapper from that component's player,
 * its play and stop methods, a loop setter and the sound name. IsValideComponent runs the same
 * type test, so callers can check a component before ToSoundWrapper would throw for it.
 */
using System;
using Evtero.AudioPlayers;
using Evtero.Components;
using Evtero.Scene.V2;
using Evtero.Scene.V3;

namespace ReelsEngine.V2ToV3Migration
{
	/// <summary>
	/// Wraps the sound players of both scene versions (V2.SoundPlayerSceneObject / V3.SoundPlayerNode)
	/// behind ISoundPlayerWrapper.
	/// </summary>
	public static class SoundPlayerWrapperBuilder
	{
		public static bool IsValideComponent(GameComponent component)
		{
			return component is SoundPlayerSceneObject || component is SoundPlayerNode;
		}

		public static ISoundPlayerWrapper ToSoundWrapper(this GameComponent component)
		{
			// A V2 object changes looping through its own Loop property; its sound name is null
			// unless it is a SoundSceneObject.
			if (component is SoundPlayerSceneObject sceneObject)
				return new SoundPlayerWrapper(component, sceneObject.Player, sceneObject.Play, sceneObject.Stop,
					loop => sceneObject.Loop = loop, (sceneObject as SoundSceneObject)?.SoundName);
			// A V3 node changes looping on its player directly.
			if (component is SoundPlayerNode node)
				return new SoundPlayerWrapper(component, node.Player, node.Play, node.Stop,
					loop => node.Player.Looping = loop, (node as SoundNode)?.SoundName);
			// A null component also lands here, since neither type test matches null; the message
			// then says so.
			throw new ArgumentException($"Can not cast.{ component } in 'ToSoundWrapper' { (component == null ? " Component is null" : string.Empty) }");
		}

		private class SoundPlayerWrapper : ISoundPlayerWrapper
		{
			private readonly Func<bool> _play;
			private readonly Action _stop;
			private readonly Action<bool> _setLoop;
			private readonly string _soundName;

			public SoundPlayerWrapper(GameComponent root, AbstractPlayer player, Func<bool> play, Action stop, Action<bool> setLoop, string soundName)
			{
				Root = root;
				Player = player;
				_play = play;
				_stop = stop;
				_setLoop = setLoop;
				_soundName = soundName;
			}

			public AbstractPlayer Player { get; }

			public GameComponent Root { get; }

			public bool IsPlaying => Player.State == PlayerState.Playing;

			/// <summary>
			/// Reads looping from the player but writes it through the setter chosen in
			/// ToSoundWrapper.
			/// </summary>
			public bool Loop
			{
				get { return Player.Looping; }
				set { _setLoop(value); }
			}

			public bool Play() => _play();

			public void Stop() => _stop();

			/// <summary>
			/// The sound's resource name, or the component's id for a player built in code.
			/// </summary>
			public string GetSoundName() => _soundName ?? Root.Id;
		}
	}
}
