using Evtero;
using Evtero.Components;
using Evtero.Content;
using Evtero.Events;
using Evtero.Glyph;
using Evtero.Graphics;
using Evtero.Input;
using Evtero.Renderers;
using Evtero.Sprite;
using Evtero.Utils;
using Evtero.Scene.V1.Widgets.Styles;

namespace Evtero.Scene.V1.Widgets
{
	/// <summary>
	/// Touchable widget with a pressed state; StateChanged fires only on real changes and Up when a
	/// press completes.
	/// </summary>
	public class AbstractButton : Evtero.Scene.V1.Widgets.Widget
	{
		#region Fields
		private bool down;
		private bool captured;
		private StyleOptionButton styleOption;
		#endregion

		#region Events
		public event System.Action<AbstractButton, Touch, Touch> Up;
		public event System.Action<AbstractButton, bool> StateChanged;
		#endregion

		#region Construct
		public AbstractButton(Game game, IContentManager contentManager)
			: base(game, contentManager)
		{
			down = false;
			IsTouchable = true;
			styleOption = new StyleOptionButton();
		}
		#endregion

		#region Pulbic
		public string FontName { get; set; }
		public string SpriteName { get; set; }
		public Evtero.Glyph.AbstractGlyphMap GlyphMap { get; set; }
		public SpriteFrameSheet SpriteFrameSheet { get; set; }
		public string Text { get; set; }
		/// <summary>
		/// Raises StateChanged only when the value differs, so setting the same value again fires
		/// nothing.
		/// </summary>
		public bool Down
		{
			get { return down; }
			set
			{
				if (down != value)
				{
					down = value;
					DoStateChanged(down);
				}
			}
		}
		#endregion

		#region Protected
		protected void DoStateChanged(bool state)
		{
			if (StateChanged != null)
				StateChanged(this, state);
		}
		protected void DoUp(Touch begin, Touch end)
		{
			if (Up != null)
				Up(this, begin, end);
		}

		/// <summary>
		/// Loads font and sprite only when named; otherwise values set directly stay.
		/// </summary>
		protected override void OnInitialize()
		{
			base.OnInitialize();
			if (!string.IsNullOrEmpty(FontName))
				GlyphMap = ContentManager.Load<AbstractGlyphMap>(FontName);
			if (!string.IsNullOrEmpty(SpriteName))
				SpriteFrameSheet = ContentManager.Load<SpriteFrameSheet>(SpriteName);
		}

		/// <summary>
		/// A button with a touch area holds only the touches that begin in it, to their end, while it is touchable, as the V2
		/// button's dispatch holds them (the scene hands every touch to each of its objects); one with none takes each touch
		/// that reaches it.
		/// </summary>
		public override void DispatchEvent(Event e)
		{
			if (e is AbstractTouchEvent touch && !TouchableArea.IsEmpty())
			{
				if (touch is TouchEvent)
					captured = IsInPoint(touch.Touch.Location);
				var held = captured && IsTouchable;
				if (touch is UpEvent || touch is CancelTouchEvent)
					captured = false;
				if (!held)
					return;
			}
			base.DispatchEvent(e);
		}

		/// <summary>
		/// Draws only through the style; without a Style nothing is drawn.
		/// </summary>
		protected override void DrawSelf(RenderContext renderContext)
		{
			if (Style != null)
			{
				// Option is refreshed from the current button state before every draw.
				styleOption.InitFrom(this);
				Style.Draw(TransformModel, Size,  styleOption, renderContext);
			}
		}
		#endregion
	}
}
