/*
 * Manages streamed music and videos for slot 21. Spin states play a song: a random one normally,
 * and song 5 once free spins or auto spins run. When a song ends, the next is chained. A fade
 * effect tied to the current player is applied at each spin stop; its Beginning resumes the player
 * and its Done pauses it. Flags for free spins and auto spins decide when song 5 starts and when
 * it stops. The free-spin intro plays a big video, pausing the song meanwhile. The slot's
 * additional-video events drive matching streamed sounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame;
using ZALVETIA.Machines.Slot.Events.AutoSpinEvents;
using ZALVETIA.Machines.Sound;
using ZALVETIA.Machines.VideoSlot.NRE;
using Evtero;
using Evtero.AudioPlayers;
using Evtero.Components;
using Evtero.Content;
using Evtero.Scene.V1;
using Evtero.Scene.V2;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.DeviceInfo;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using ZALVETIA.Machines.VideoSlot;
using ZALVETIA.Machines.VideoSlot.VideoSlot;

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
	public class VideoSlot21 : ZALVETIA.Machines.VideoSlot.VideoSlot.VideoSlotPlugin, IListener<End>
	{
		private VideoSceneObject _startFreeSpinsVideo;

		private PluginFadeEffect m_songEffect;
		private AbstractPlayer m_song;
		/// <summary>
		/// Set once song 5 is started for free or auto spins. It is cleared by StopFreeSpinsSong.
		/// </summary>
		private bool _freeSpinsSongRunning;
		private bool _freeSpinsRunning;
		private bool _autoSpinsRunning;
		/// <summary>
		/// True when free or auto spins are running and song 5 is not already on. For example, auto
		/// spins starting give true; after song 5 starts the flag makes it false, so later spin
		/// states keep the same song.
		/// </summary>
		private bool NeedPlayFreeSpinsSong { get { return !_freeSpinsSongRunning && (_freeSpinsRunning || _autoSpinsRunning); } }
		/// <summary>
		/// -1 means no configured value; GetElvisSong then uses a fade parameter of 8.
		/// </summary>
		private int m_fadeOutEffectParam = -1;

		public VideoSlot21(SlotsGame game, IGameService gameService, UserSettings userSettings, GameSession gameSession, IDispatcher dispatcher, IUiControlFactory uiFactory)
			: base(game, 21, gameService, userSettings, gameSession, dispatcher, uiFactory, true)
		{}
		
		private Slot21 Slot21 { get { return (Slot21)(object)m_slot; } }

		public override void Create(SlotsGame game, IContentManager commonContentManager)
		{
			base.Create(game, commonContentManager);

			// Both handlers are removed again in Destroy.
			Slot21.AdditionalVideoStarted += OnAdditionalVideoStarted;
			Slot21.AdditionalVideoDone += AdditionalVideoDone;

			string tempStr = m_slot.Configuration.GetValue(ConfigurationSectionType.Machine, "FadeOutEffectParam");
			if (!string.IsNullOrEmpty(tempStr))
			{
				// A configured value of "12" gives a fade parameter of 12. A non-integer value
				// makes Convert.ToInt32 throw.
				m_fadeOutEffectParam = Convert.ToInt32(tempStr);
			}
		}

		protected override void OnFreeSpinsStarted()
		{
			// On a fresh award, the intro video stays in the scene until this point and is removed
			// here for good.
			if (_startFreeSpinsVideo != null)
			{
				_startFreeSpinsVideo.Parent.RemoveChild(_startFreeSpinsVideo, ComponentRemoveMode.Forever);
				_startFreeSpinsVideo = null;
			}

			_freeSpinsRunning = true;
			
			base.OnFreeSpinsStarted();
		}

		public override void Handle(Start message)
		{
			// Auto spins count as a reason to play song 5 from the next spin state onward.
			_autoSpinsRunning = true;

			base.Handle(message);
		}

		public void Handle(End message)
		{
			_autoSpinsRunning = false;

			// The song keeps playing if free spins are still running when auto spins end.
			if (!NeedPlayFreeSpinsSong)
				StopFreeSpinsSong();
		}

		protected override void OnFreeSpinsFinished()
		{
			_freeSpinsRunning = false;

			if (!NeedPlayFreeSpinsSong)
				StopFreeSpinsSong();

			base.OnFreeSpinsFinished();
		}

		private void StopFreeSpinsSong()
		{
			if (m_songEffect != null)
			{
				m_songEffect.Stop();
				m_songEffect = null;
			}

			if (m_song != null)
			{
				m_song.Stop();
				m_song.Dispose();
				m_song = null;
			}

			// Cleared so a later free or auto spin run starts song 5 again.
			_freeSpinsSongRunning = false;
		}

		private void OnAdditionalVideoStarted(int i)
		{
            if (m_soundManager != null)
            {
                m_soundManager.Stop();
                // Stops other sounds and plays the streamed sound for that video. For example, i =
                // 3 gives "_i_03_big".
                m_soundManager.PlayStreamedSound(string.Format("_i_{0:00}_big", i));
            }
		}

		private void AdditionalVideoDone(int i)
		{
            if (m_soundManager != null)
            {
                m_soundManager.StopStreamedSound(string.Format("_i_{0:00}_big", i));
            }
		}

		protected override ZALVETIA.Machines.VideoSlot.VideoSlot.Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
		{
			return new Slot21(game, commonContentManager, _dispatcher);
		}
		
		protected override void FixSlotPositionForIpad(ZALVETIA.Machines.VideoSlot.VideoSlot.Slot slot)
		{}

        protected override void ShowFreeSpinIntroPopup(IScattterAction action, bool isDimmed, string nameState)
        {
            VideoSceneObject freeSpinsVideo = Slot21.GetAdditionalVideo("slot/video_big.bik", 0, 5);
			_startFreeSpinsVideo = freeSpinsVideo;

			// Only a fresh award (remaining equals total) goes on to the base intro popup after
			// the video. Added spins just finish the scatter action, and their video, which no
			// start of free spins takes out, goes as it ends.
			if (IsFreeSpins(m_spinResult) && m_spinResult.freeSpins == m_spinResult.totalFreeSpins)
			{
				freeSpinsVideo.VideoPlayer.Done += () => base.ShowFreeSpinIntroPopup(action, true, nameState);
			}
			else
			{
				freeSpinsVideo.VideoPlayer.Done += () =>
				{
					_startFreeSpinsVideo = null;
					freeSpinsVideo.Parent.RemoveChild(freeSpinsVideo, ComponentRemoveMode.Forever);
				};
				freeSpinsVideo.VideoPlayer.Done += action.Finish;
			}

			// On start, the song's fade is stopped and the song paused, so only the
			// "startFreeSpins" sound is heard over the video.
			freeSpinsVideo.VideoPlayer.Started += () =>
			                                      {
			                                          if (m_songEffect != null)
			                                          {
			                                              m_songEffect.Stop();
			                                          }
			                                          if (m_song != null)
			                                          {
			                                              m_song.Pause();
			                                          }

										              m_soundManager.Stop();
										              m_soundManager.PlayStreamedSound("startFreeSpins"); 
									              };
			freeSpinsVideo.VideoPlayer.Done += () => m_soundManager.StopStreamedSound("startFreeSpins");
			freeSpinsVideo.VideoPlayer.Start(0);
        }

        /// <summary>
        /// Left empty; free-spin music comes from the song handling in OnEnterState.
        /// </summary>
        protected override void PlayFreeSpinsSound() { }
        
		protected override void OnEnterState(VideoSlotPluginState videoSlotPluginState)
		{
			base.OnEnterState(videoSlotPluginState);

			if (videoSlotPluginState == VideoSlotPluginState.Spin ||
			    videoSlotPluginState == VideoSlotPluginState.FreeSpin ||
			    videoSlotPluginState == VideoSlotPluginState.AutoSpin)
			{
				// The old song is unhooked before it is stopped, so its PlayingFinished cannot
				// chain another song over song 5.
				if (NeedPlayFreeSpinsSong)
				{
					if (m_song != null)
					{
						m_song.PlayingFinished -= ElvisSongFinished;
						m_song.Stop();
						m_song.Dispose();
					}

					m_soundManager.Stop();

					m_song = GetElvisSong(5);
					// If song 5 cannot be created, the flag stays false, so the next spin state
					// tries again.
					if (m_song == null)
						return;

					_freeSpinsSongRunning = true;
					m_song.PlayingFinished += ElvisSongFinished;
				}
				else if (m_song == null)
				{
					m_song = GetElvisSong();
					if (m_song == null)
						return;
					m_song.PlayingFinished += ElvisSongFinished;
				}

				// A fade still running from the last spin stop is cancelled before the song is
				// resumed.
				if (m_songEffect != null)
				{
					m_songEffect.Stop();
				}

				m_song.Resume();
				m_song.Play();
			}
		}
        
        protected override void OnFreeSpin()
        {
            UpdateFreeSpins();
            m_footer.SetFreeSpinMode(true);
            // The experience value is the session's XP multiplier times the total feature value;
            // for example, 2 and 3 give 6.
            FireExpierenceChanged(_gameSession.XpMultiplierValue * GameFeatureManager.TotalFeatureValue);
            StartSpin(SpinType.FreeSpin);
        }

		/// <summary>
		/// Chains the next song when one ends. Only _freeSpinsRunning is checked, so during auto
		/// spins alone the next song is a random one.
		/// </summary>
		private void ElvisSongFinished()
		{
			if (m_song != null)
			{
				m_song.PlayingFinished -= ElvisSongFinished;

				if (m_songEffect != null)
				{
					m_songEffect.Stop();
					m_songEffect = null;
				}

				m_song.Dispose();
				m_song = null;
			}

			m_song = GetElvisSong(_freeSpinsRunning ? 5 : -1);

			if (m_song == null)
				return;

			m_song.Volume = 1;
			m_song.PlayingFinished += ElvisSongFinished;
			m_song.Play();
		}

		/// <summary>
		/// An explicit index drops the existing fade effect, so a new one is built for the returned
		/// player. The default -1 picks an index with Next(0, 5) and keeps any existing effect. A
		/// missing stream returns null and leaves the effect as it was.
		/// </summary>
		private AbstractPlayer GetElvisSong(int index = -1)
		{
			if (index == -1)
			{
				index = StaticRandom.Instance.Next(0, 5);
			}
			else if (m_songEffect != null)
			{
				m_songEffect.Stop();
				m_songEffect = null;
			}

            StreamingPlayer player = m_soundManager.CreateStreamedSound(string.Format("song_{0}", index));
            if (player == null)
            {
                return null;
            }
			player.Looping = false;

			if (m_songEffect == null)
			{
				m_songEffect = new PluginFadeEffect(player);
				// The fade parameter is the configured value when it is zero or more, otherwise 8.
				m_songEffect.SetParams(m_game, Fade.Out, m_fadeOutEffectParam >= 0 ? m_fadeOutEffectParam : (float)8);

				m_songEffect.Beginning += player.Resume;
				m_songEffect.Done += player.Pause;
			}

			return player;
		}

		protected override void OnWinLineAnimationStarted(int[] icons, List<int> resultWinLineIcons, List<List<int>> viewReels, bool isExpandingWild)
		{
			HashSet<int> iconSet = new HashSet<int>(icons);
			// Only when every winning icon is 2 does this play, e.g. {2,2,2}; {2,2,4} gives two
			// distinct values and an empty array gives none, so neither plays.
			if (iconSet.Count == 1 && iconSet.First() == 2)
			{
				m_soundManager.PlayStreamedSound(string.Format("_i_{0:00}_big", 2));
			}

			base.OnWinLineAnimationStarted(icons, resultWinLineIcons, viewReels, isExpandingWild);
		}

		protected override void StopSpin(SpinGameResponse spinResult, bool force)
		{
			base.StopSpin(spinResult, force);

			// Pause song
			if (m_songEffect != null)
			{
				// Starting the fade resumes the player through Beginning, and its Done pauses it.
				m_songEffect.Apply();
			}
		}

		public override void Pause(bool pause)
		{
			base.Pause(pause);

		    if (m_slot != null)
		    {
		        Slot21.Pause(pause);
		    }
		}

		public override void Destroy()
		{
			// Slot21 is null when m_slot is null, since it is just a cast of that field.
			if (Slot21 != null)
			{
				Slot21.AdditionalVideoStarted -= OnAdditionalVideoStarted;
				Slot21.AdditionalVideoDone -= AdditionalVideoDone;
			}

			if (m_songEffect != null)
			{
				m_songEffect.Stop();
				m_songEffect = null;
			}

			if (m_song != null)
			{
				m_song.Dispose();
				m_song = null;
			}
			
			base.Destroy();
		}
	}
}
