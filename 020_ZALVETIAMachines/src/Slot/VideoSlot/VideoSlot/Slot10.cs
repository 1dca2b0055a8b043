/*
 * Plays win videos for a slot whose wild icon (id 3) takes on the look of the symbol it stands in
 * for. Load fills a dictionary with up to twenty transformation video players, keyed 1 to 20.
 * FillVideos adds each winning icon's own video. For a wild it instead adds, through
 * CreateTransformationVideo, the transformation video of the first non-wild symbol on the win
 * line. Unload and Dispose release every cached player.
 */
namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
	using Evtero;
	using Evtero.Content;
	using Evtero.Scene.V1;
	using Evtero.Video;
	using Evtero.Media;
	using Slots.Common;
	using Slots.Common.Screen;
	using Evtero.Scene.V2;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using SpinGameResponse = Slots.Common.API.Model.Machine.SpinGameResponse;
	using ZALVETIA.Machines.VideoSlot.VideoSlot;
	using Slots.Common.Plugin;
	using Slots.Common.API.Model.Machine;

	public class Slot10 : TouchableSlot
	{
		/// <summary>
		/// Configuration key for each transformation video; the two-digit format turns index 7 into
		/// transformationVideo_07.
		/// </summary>
		private const String TRANSFORMATION_VIDEOS_PATTERN = "transformationVideo_{0:d2}";
		/// <summary>
		/// LoadTransformationVideos tries keys 1 through this count, one per symbol id 0 to 19.
		/// </summary>
		private const int TRANSFORMATION_ICONS_COUNT = 20;
		private const int FREE_SPIN_ID = 2;

		protected Int32 WildIcon { get { return 3; } }

		private IContentManager m_contentManager;
		private Dictionary<Int32, VideoPlayer> m_transformationVideos;

		public override Int32 FreeSpinIconId { get { return FREE_SPIN_ID; } }
		
		public Slot10(SlotsGame game, IContentManager commonContentManager, IDispatcher dispatcher)
            : base(game, commonContentManager, dispatcher)
		{
			m_contentManager = commonContentManager;
			m_transformationVideos = new Dictionary<int, VideoPlayer>();
		}
		
		public override void Load()
		{
			base.Load();
			LoadTransformationVideos();
		}
		
		/// <summary>
		/// Fills the cache from configured paths and skips keys whose player already has a video
		/// description, so a repeated Load only retries missing or failed entries.
		/// </summary>
		private void LoadTransformationVideos()
		{
			if (m_transformationVideos != null)
			{
				for (int i = 0; i < TRANSFORMATION_ICONS_COUNT; i++)
				{
					VideoPlayer player = null;
					m_transformationVideos.TryGetValue(i + 1, out player);
					if (player == null || player.VideoDescription == null)
					{
						Stream stream = null;
						// A missing configuration value or an unopened stream leaves that key
						// unloaded without raising an error.
						string path = Configuration.GetValue (ConfigurationSectionType.COMMON, String.Format(TRANSFORMATION_VIDEOS_PATTERN, i + 1));
						if (path != null)
						{
							stream = m_contentManager.OpenStream(path);
						}
						if (stream != null)
						{
							// An existing entry with no usable video is disposed and replaced only
							// once a decoder is obtained; if decoding fails, the stream is
							// disposed and the old entry stays.
							if (m_transformationVideos.ContainsKey(i + 1))
							{
								IVideoDecoder decoder = m_game.MediaProviders.GetProvider<IVideoDecoderProvider>().GetVideoDecoder(stream);
								if (decoder != null)
								{
									player.Dispose();
									m_transformationVideos[i + 1] = new VideoPlayer(m_game.Platform, m_game.FramePulse,  decoder);
								}
								else
								{
									stream.Dispose();
								}
							}
							else
							{
								VideoPlayer player1 = null;
								IVideoDecoder decoder = m_game.MediaProviders.GetProvider<IVideoDecoderProvider>().GetVideoDecoder(stream);
								if (decoder != null)
								{
									player1 = new VideoPlayer(m_game.Platform, m_game.FramePulse, decoder);
								}
								else
								{
									stream.Dispose();
								}
								if (player1 != null)
								{
									m_transformationVideos.Add(i + 1, player1);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// A win line stores flat cell indexes; the first one holding a non-wild symbol picks which
		/// transformation video replaces a winning wild.
		/// </summary>
		protected override void FillVideos(ref List<IDrawableIcon> videos, int icon, int pos, Slots.Common.API.Model.Machine.WinLineResult resultWinLine, List<List<int>> viewReels)
		{
			var iconVideo = CreateIconVideo(icon, pos);
			if (iconVideo == null) return;
			int neededIcon = -1;
			foreach (int niconOfTheRow in resultWinLine.icons)
			{
				// With five reels, index 12 decodes to reel 2 of row 2.
				int reel = niconOfTheRow % Slot.ReelsCount;
				int iconOfTheRow = niconOfTheRow / Slot.ReelsCount;
				var row = viewReels[iconOfTheRow];
				var winIconInTheRow = row[reel];
				if (winIconInTheRow != WildIcon)
				{
					neededIcon = winIconInTheRow;
					break;
				}
			}

			// The free-spin icon's video plays once instead of looping.
			if (icon == FREE_SPIN_ID)
			{
				iconVideo.VideoPlayer.Loop = false;
			}

			// A wild whose transformation video is missing adds nothing, and a line made only of
			// wilds keeps the wild's own video.
			if (icon == WildIcon && neededIcon >= 0)
			{
				iconVideo = CreateTransformationVideo(neededIcon, pos);
				if (iconVideo != null)
				{
					videos.Add(iconVideo);
				}
			}
			else
			{
				videos.Add(iconVideo);
			}
		}
		
		/// <summary>
		/// Dictionary keys are symbol id plus one, so symbol 0 uses key 1. The result wraps the
		/// cached player, positioned with the wild's icon offset.
		/// </summary>
		protected IconVideo CreateTransformationVideo(int icon, int pos)
		{
			VideoPlayer video = null;
			m_transformationVideos.TryGetValue(icon + 1, out video);

			if (video == null) return null;

			int reel = pos % ReelsCount;
			int icn = pos / ReelsCount;
			Vector2D iconWorldPosition = ReelsSceneObjects[reel].GetIconWorldPosition(icn) + IconsOffsets[WildIcon];

			return new IconVideo(video, m_game, icon, reel, icn, iconWorldPosition);
		}
		
		/// <summary>
		/// Unlike Unload, this also disposes the content manager that opened the video streams.
		/// </summary>
		public override void Dispose()
		{
			if (m_contentManager != null)
			{
				m_contentManager.Dispose();
				m_contentManager = null;
			}
			foreach (KeyValuePair<Int32,VideoPlayer> item in m_transformationVideos)
			{
				item.Value.Dispose();
			}
			m_transformationVideos.Clear();
			base.Dispose();
		}

		public override void Unload()
		{
			foreach (KeyValuePair<Int32, VideoPlayer> item in m_transformationVideos)
			{
				item.Value.Dispose();
			}
			m_transformationVideos.Clear();
			base.Unload();
		}
		
		protected override Boolean IsNeedInitialVideo() { return true; }
		protected override Boolean IsNeedFinalVideo() { return true; }
	}
}
