/*
 * Scrolls a child content object inside this area by moving the child opposite to the content
 * offset. OnTouch turns finger deltas into local space and feeds them to a ScrollBehavior, and it
 * passes the same points to a TapBehaviour for taps. DispatchEvent turns a wheel step into a
 * single Down/Up pair. Both behaviours report new positions through ChangePosition into
 * ContentOffset, which moves the content, updates the optional scroll bars and raises Scroll.
 * Whenever the viewport or content size changes, both sizes are sent again to the scroll behaviour
 * and the bars.
 */
using System;
using Evtero.Components;
using Evtero.Events;

namespace Evtero.Scene.V2.Widgets
{
	using Input = Evtero.Input;
	public class ScrollArea : SceneObject
	{
		/// <summary>
		/// Fixed time step handed to ScrollBehavior.Move and Up with each drag event, instead of a
		/// measured interval between events.
		/// </summary>
		const float DefaultFrameTime = 16.666666f;
		/// <summary>
		/// Last touch of the current drag; deltas are measured from it. Null means no drag is
		/// active, so move, up and cancel events leave the scroll state alone.
		/// </summary>
		Input.Touch _prevTouch;
		TapBehaviour _tapBehaviour;
		ScrollBehavior _scrollBehavior;
		ScrollToBehavior _scrollToBehavior;

		IScrollBar _hBar;
		IScrollBar _vBar;

		protected SceneObject ContentView;

		/// <summary>
		/// Set once the finger has travelled past MoveThreshold; from then on the children get a
		/// cancel and stay blocked until up or cancel.
		/// </summary>
		bool _isScrolling;
		/// <summary>
		/// Squared distance (15 units), compared with dx * dx + dy * dy so no square root is
		/// needed; the same value is given to the tap behaviour as its threshold.
		/// </summary>
		const float MoveThreshold = 15 * 15;
		/// <summary>
		/// Copied into WheelSensitivity by the constructor, so changing it later affects only areas
		/// built afterwards.
		/// </summary>
		public static float DefaultWheelSensitivity = 1f;
		public float WheelSensitivity;

		/// <summary>
		/// Raised with the new offset each time ContentOffset is set, including every step reported
		/// by the behaviours.
		/// </summary>
		public event Action<Vector2D> Scroll;

		public ScrollArea(Game game, Size contentSize)
			: base(game)
		{
			IsTouchable = true;
			WheelSensitivity = DefaultWheelSensitivity;

			// ContentView must exist before the behaviour setters below run, because the
			// ScrollBehaviour setter reads its bounds; OnInitialize sends the sizes again once the
			// viewport is resolved.
			ContentView = new SceneObject(game);
			ContentView.BoundingRect = new Rectangle(0, 0, contentSize.Width, contentSize.Height);
			this.AddChild(ContentView);

			this.TapBehaviour = new DefaultTapBehaviour();
			this.ScrollBehaviour = new BounceableScrollBehavior(this.FramePulse);
			this.ScrollToBehaviour = new InterpolateScrollToBehavior(this.FramePulse);

			this.TapBehaviour.Threshold = MoveThreshold;
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();

			// An empty viewport takes the parent's bounds and an empty touchable area takes the
			// viewport, so this must run before the bars and behaviour receive sizes below.
			if (Rectangle.IsValueEmpty(ref BoundingRect))
			{
				if(Parent != null)
				{
					BoundingRect = Parent.BoundingRect;
				}
			}

			if (Rectangle.IsValueEmpty(ref TouchableArea))
			{
				TouchableArea = BoundingRect;
			}

			UpdateScrollBarParams();

			var viewportSize = BoundingRect.Size();
			var contentSize = ContentView.BoundingRect.Size();
			_scrollBehavior.SetParams(ref viewportSize, ref contentSize);
		}


		/// <summary>
		/// Stops any drag or fling first, then animates from the current offset to the target; each
		/// step returns through ChangePosition into ContentOffset.
		/// </summary>
		public void ScrollTo(Vector2D offset)
		{
			_scrollBehavior.Cancel();
            _scrollToBehavior.Begin(ContentOffset, offset);
		}

		public void AddContent(SceneObject item)
		{
			if (item != null)
			{
				ContentView.AddChild(item);
			}
		}

		public void RemoveContent(SceneObject item, ComponentRemoveMode mode)
		{
			if (item != null)
			{
				ContentView.RemoveChild(item, mode);
			}
		}

		/// <summary>
		/// Bars and scroll behaviour are updated only when the size really differs; the null check
		/// covers calls made before a ScrollBehaviour is assigned.
		/// </summary>
		public Size ViewportSize
		{
			get
			{
				return BoundingRect.Size();
			}
			set
			{
				var size = new Size();
				Rectangle.ToSize(ref BoundingRect, out size);
				if (!Size.Equals(ref size, ref value))
				{
					BoundingRect = new Rectangle(value);
					UpdateScrollBarParams();

					if(_scrollBehavior != null)
					{
						var contentSize = ContentView.BoundingRect.Size();
						_scrollBehavior.SetParams(ref value, ref contentSize);
					}
				}
			}
		}

		/// <summary>
		/// Gets and sets the content view's whole bounds rectangle; a change resends viewport and
		/// content sizes to bars and behaviour.
		/// </summary>
		public Rectangle ContentSize
		{
			get
			{
				return ContentView.BoundingRect;
			}
			set
			{
				if (!Rectangle.Equals(ref ContentView.BoundingRect, ref value))
				{
					ContentView.BoundingRect = value;
					UpdateScrollBarParams();

					if(_scrollBehavior != null)
					{
						var viewportSize = BoundingRect.Size();
						var contentSize = ContentView.BoundingRect.Size();
						_scrollBehavior.SetParams(ref viewportSize, ref contentSize);
					}
				}
			}
		}

		/// <summary>
		/// The offset is the negated content position: an offset of (0, 120) puts the content at
		/// (0, -120), showing the part that starts 120 units down.
		/// </summary>
		public Vector2D ContentOffset
		{
			get
			{
				return new Vector2D(-ContentView.TransformModel.position.X, -ContentView.TransformModel.position.Y);
			}
			set
			{
				ContentView.TransformModel.Position = new Vector2D(-value.X, -value.Y);

				UpdateScrollBars();
				if (Scroll != null)
				{
					Scroll(value);
				}
			}
		}

		/// <summary>
		/// Method group wired to ChangePosition of both behaviours, so every animated step passes
		/// through the ContentOffset setter.
		/// </summary>
		void SetContentOffset(Vector2D offset)
		{
			ContentOffset = offset;
		}

		/// <summary>
		/// The PointTouch and PointTouchUp handlers move from the old instance to the new one, so a
		/// replaced behaviour no longer calls back.
		/// </summary>
		public TapBehaviour TapBehaviour
		{
			get
			{
				return _tapBehaviour;
			}
			set
			{
				if(_tapBehaviour != null)
				{
					_tapBehaviour.PointTouch -= OnPointTouch;
					_tapBehaviour.PointTouchUp -= OnPointTouchUp;
				}

				_tapBehaviour = value;

				if(_tapBehaviour != null)
				{
					_tapBehaviour.PointTouch += OnPointTouch;
					_tapBehaviour.PointTouchUp += OnPointTouchUp;
				}
			}
		}

		/// <summary>
		/// Hooks for subclasses; the tap behaviour calls them with points in this object's local
		/// space.
		/// </summary>
		protected virtual void OnPointTouch(Vector2D point)
		{
		}

		protected virtual void OnPointTouchUp(Vector2D point)
		{
		}


		/// <summary>
		/// Pointer events reach the children only when they fall inside this area; all other events
		/// are passed on.
		/// </summary>
		protected override void ProceedToChildren(Event e)
		{
			var pe = e as AbstractPointerEvent;
			if (pe != null)
			{
				if (IsInPoint(pe.Touch.Location))
				{
					base.ProceedToChildren(e);
					if(e is AbstractTouchEvent)
					{
						// Forbid double handling of Touch event in child items
						e.Ignore();
					}
				}
			}
			else
			{
				base.ProceedToChildren(e);
			}
		}

		/// <summary>
		/// Touch events go to the content view first and are then marked ignored before the base
		/// handling runs.
		/// </summary>
		public override void ProcessEvent(Event e)
		{
			if(e is AbstractTouchEvent)
			{
				ContentView.SendEvent(e);
				e.Ignore();
			}

			base.ProcessEvent(e);
		}

		/// <summary>
		/// A wheel event inside a touchable area drops any drag, cancels touches in the content and
		/// scrolls along the axis that can scroll. yOffset is passed as the X argument of Up and
		/// delta as Y: with Direction.Y, viewport 200 high, content 500 high, sensitivity 1 and
		/// wheel delta 3, the call is Up(position, 0, 3, 1); were the content to fit vertically it
		/// would be Up(position, 3, 0, 1), moving sideways. Direction.X mirrors this.
		/// </summary>
		public override void DispatchEvent(Event e)
		{
			if(IsTouchable)
			{
				var we = e as WheelEvent;
				if (we != null && IsInPoint(we.Touch.Location))
				{
					_prevTouch = null;
					ContentView.SendEvent(new CancelTouchEvent(we.Touch));

					ShowScrollBars();

					var delta = WheelSensitivity * we.WheelDelta;
					var yOffset = delta;
					if (we.Direction == Direction.Y)
					{
						if (BoundingRect.Height >= ContentView.BoundingRect.Height)
						{
							delta = 0;
						}
						else
						{
							yOffset = 0;
						}
					}
					else if (we.Direction == Direction.X)
					{
						if (BoundingRect.Width >= ContentView.BoundingRect.Width)
						{
							yOffset = 0;
						}
						else
						{
							delta = 0;
						}
					}
					// Down followed at once by Up at the current position turns the wheel step
					// into one release with frame time 1.
					_scrollBehavior.Down(ContentView.TransformModel.position);
					_scrollBehavior.Up(ContentView.TransformModel.position,
						yOffset, delta, 1);
					we.Accept();
				}
			}
			base.DispatchEvent(e);
		}

		/// <summary>
		/// Down starts a gesture, move sends drag steps, up releases with the last delta and cancel
		/// releases with zero delta and time; afterwards the same event goes to the tap behaviour
		/// in local coordinates.
		/// </summary>
		protected override void OnTouch(AbstractTouchEvent e)
		{
			base.OnTouch(e);

			var ev = e as TouchEvent;
			var mv = e as MoveEvent;
			var uv = e as UpEvent;
			var cv = e as CancelTouchEvent;
			if (ev != null)
			{
				_prevTouch = e.Touch;

				_scrollBehavior.Down(ContentView.TransformModel.position);

				_isScrolling = false;
				// A new touch stops a running ScrollTo animation so the finger takes over.
				_scrollToBehavior.Cancel();
			}
			else if (mv != null)
			{
				if(_prevTouch != null)
				{
					var delta = new Vector2D(mv.MoveTouch.Location.X - _prevTouch.Location.X,
						mv.MoveTouch.Location.Y - _prevTouch.Location.Y);

					// A 20-unit finger move on a view scaled by 2 becomes a 10-unit local delta,
					// which keeps the content under the finger.
					ApplyWorldTransform(ref delta);

					if (!_isScrolling)
					{
						// Distance is taken from e.Touch to the current move point rather than
						// from _prevTouch.
						Point startLocation = e.Touch.Location;
						Point moveLocation = mv.MoveTouch.Location;
						float dx = startLocation.X - moveLocation.X;
						float dy = startLocation.Y - moveLocation.Y;

						_isScrolling = (dx * dx + dy * dy) > MoveThreshold;
						if (_isScrolling)
						{
							// Children get a cancel for this touch and are blocked, so a drag does
							// not end as a tap on an item.
							ContentView.SendEvent(new CancelTouchEvent(e.Touch));
							ContentView.BlockEvents = true;

							ShowScrollBars();
						}
					}

					// Move gets the delta even before the threshold is crossed, so the content
					// follows from the first move.
					_scrollBehavior.Move(ContentView.TransformModel.position, delta.X, delta.Y, DefaultFrameTime);
					_prevTouch = mv.MoveTouch;
				}
			}
			else if (uv != null)
			{
				if(_prevTouch != null)
				{
					var delta = new Vector2D(uv.UpTouch.Location.X - _prevTouch.Location.X,
											  uv.UpTouch.Location.Y - _prevTouch.Location.Y);

					ApplyWorldTransform(ref delta);

					_scrollBehavior.Up(ContentView.TransformModel.position, delta.X, delta.Y, DefaultFrameTime);

					_prevTouch = null;
					_isScrolling = false;

					ContentView.BlockEvents = false;
				}
			}
			else if (cv != null)
			{
				if(_prevTouch != null)
				{
					_scrollBehavior.Up(ContentView.TransformModel.position, 0, 0, 0);

					_prevTouch = null;
					_isScrolling = false;

					ContentView.BlockEvents = false;
				}
			}

			if (ev != null)
			{
				// The tap behaviour gets points through the inverse world transform; for moves it
				// gets both e.Touch and the current point.
				var p = new Vector2D(e.Touch.Location);
				Vector2D l = default;
				TransformOrigin2D.InvertTransformVector(ref TransformModel.WorldTransform, ref p, out l);
				_tapBehaviour.OnDown(l);
			}
			else if (mv != null)
			{
				var pr = new Vector2D(e.Touch.Location);
				Vector2D pl = default;
				TransformOrigin2D.InvertTransformVector(ref TransformModel.WorldTransform, ref pr, out pl);

				var l = new Vector2D(mv.MoveTouch.Location);
				Vector2D l0 = default;
				TransformOrigin2D.InvertTransformVector(ref TransformModel.WorldTransform, ref l, out l0);

				_tapBehaviour.OnMove(pl, l0);
			}
			else if (uv != null)
			{
				var l = new Vector2D(uv.UpTouch.Location);
				Vector2D l0 = default;
				TransformOrigin2D.InvertTransformVector(ref TransformModel.WorldTransform, ref l, out l0);

				_tapBehaviour.OnUp(l0);
			}
			else if(cv != null)
			{
				var l = new Vector2D(cv.Touch.Location);
				Vector2D l0 = default;
				TransformOrigin2D.InvertTransformVector(ref TransformModel.WorldTransform, ref l, out l0);

				_tapBehaviour.OnCancel(l0);
			}

			e.Accept(this);
		}

		/// <summary>
		/// Only the linear part is inverted, since a delta must not be translated; a determinant of
		/// 0 leaves the delta unchanged.
		/// </summary>
		void ApplyWorldTransform(ref Vector2D dv)
		{
			float determinant = default;
			Matrix2D.Determinant(ref TransformModel.WorldTransform.Transform, out determinant);
			if (determinant != 0)
			{
				Matrix2D i = default;
				Matrix2D.Invert(determinant, ref TransformModel.WorldTransform.Transform, out i);
				Matrix2D.Multiply(ref i, ref dv, out dv);
			}
		}

		public ScrollToBehavior ScrollToBehaviour
		{
			get
			{
				return _scrollToBehavior;
			}
			set
			{
				if (_scrollToBehavior != null)
				{
					_scrollToBehavior.ChangePosition -= SetContentOffset;
					_scrollToBehavior.ScrollFinished -= OnScrollFinished;
				}

				_scrollToBehavior = value;

				if (_scrollToBehavior != null)
				{
					_scrollToBehavior.ChangePosition += SetContentOffset;
					_scrollToBehavior.ScrollFinished += OnScrollFinished;
				}
			}
		}

		public ScrollBehavior ScrollBehaviour
		{
			get
			{
				return _scrollBehavior;
			}
			set
			{
				if (_scrollBehavior != null)
				{
					_scrollBehavior.ChangePosition -= SetContentOffset;
					_scrollBehavior.ScrollFinished -= OnScrollFinished;
				}

				_scrollBehavior = value;

				if (_scrollBehavior != null)
				{
					var viewportSize = BoundingRect.Size();
					var contentSize = ContentView.BoundingRect.Size();
					_scrollBehavior.SetParams(ref viewportSize, ref contentSize);
					_scrollBehavior.ChangePosition += SetContentOffset;
					_scrollBehavior.ScrollFinished += OnScrollFinished;
				}
			}
		}

		/// <summary>
		/// Snaps the content to whole units when scrolling stops. Writing the position directly
		/// skips the ContentOffset setter, so no Scroll event fires and the bars are hidden without
		/// a final move.
		/// </summary>
		void OnScrollFinished()
		{
			ContentView.TransformModel.Position = new Vector2D((float)System.Math.Round(ContentView.TransformModel.position.X),
				(float)System.Math.Round(ContentView.TransformModel.position.Y));
			HideScrollBars();
		}

		#region Bar methods
		public IScrollBar HorizontalBar {
			get {
				return _hBar;
			}
			set {
				_hBar = value;
				// Before initialization, OnInitialize sends the bar sizes instead.
				if (IsInitialized) {
					UpdateScrollBarParams ();
				}
			}
		}

		public IScrollBar VerticalBar {
			get {
				return _vBar;
			}
			set {
				_vBar = value;
				if (IsInitialized) {
					UpdateScrollBarParams ();
				}
			}
		}

		void UpdateScrollBars() {
			_hBar?.UpdatePosition(ContentView.TransformModel.position);
			_vBar?.UpdatePosition(ContentView.TransformModel.position);
		}

		void ShowScrollBars() {
			_hBar?.Show();
			_vBar?.Show();
		}

		void HideScrollBars() {
			_hBar?.Hide();
			_vBar?.Hide();
		}

		/// <summary>
		/// Sizes go before positions because a bar's position math uses the stored sizes.
		/// </summary>
		void UpdateScrollBarParams() {
			_hBar?.UpdateSize(BoundingRect.Size(), ContentView.BoundingRect.Size());
			_hBar?.UpdatePosition(ContentView.TransformModel.position);
			_vBar?.UpdateSize(BoundingRect.Size(), ContentView.BoundingRect.Size());
			_vBar?.UpdatePosition(ContentView.TransformModel.position);
		}
		#endregion
	}
}
