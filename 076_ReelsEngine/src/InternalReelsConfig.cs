using System;
using Evtero;

namespace ReelsEngine
{
	/// <summary>
	/// The reels configuration as the entity systems read it, taken once from an IReelsConfig.
	/// Sizes are in pixels; speeds given to the systems are in pixels per frame at FPS frames a
	/// second.
	/// </summary>
	public class InternalReelsConfig : IReelsConfig
	{
		public int ReelCount { get; protected set; }

		/// <summary>
		/// Entities per reel: the visible lines, one spare that re-enters the window while the
		/// reel scrolls, and the lines the vertical offset pushes out of view.
		/// </summary>
		public int LineCount { get; protected set; }

		public float FPS { get; protected set; }

		public Vector2D SlotPosition { get; protected set; }

		public Vector2D SlotSize { get; protected set; }

		public Vector2D SymbolSize { get; protected set; }

		public Vector2D Offset { get; protected set; }

		/// <summary>
		/// Lines shown in the window of the slot.
		/// </summary>
		public int VisibleLineCount { get; protected set; }

		protected readonly IReelsConfig ReelsConfig;

		public InternalReelsConfig(IReelsConfig config)
		{
			ReelsConfig = config;
			ReelCount = config.ReelCount;
			VisibleLineCount = config.LineCount;
			FPS = config.FPS;
			SlotPosition = config.SlotPosition;
			SymbolSize = config.SymbolSize;
			Offset = config.Offset;
			// A 3-line window of 100 px symbols with no offset holds 4 entities a reel; the strip
			// loops over LineCount symbols, so the slot height is one symbol less.
			var hiddenLines = (int)Math.Ceiling(Math.Abs(config.Offset.Y) / config.SymbolSize.Y);
			LineCount = config.LineCount + 1 + hiddenLines;
			SlotSize = new Vector2D(config.SlotSize.X, (LineCount - 1) * config.SymbolSize.Y);
		}

		public virtual Func<float, float, float, float> GetStartEasing(int reelIndex) => ReelsConfig.GetStartEasing(reelIndex);

		public virtual Func<float, float, float, float> GetStopEasing(int reelIndex) => ReelsConfig.GetStopEasing(reelIndex);
	}
}
