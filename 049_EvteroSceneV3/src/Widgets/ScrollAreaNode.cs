/*
 * Scrollable viewport whose content sits under a ContentView container placed at the negated
 * content offset. Touch drags and wheel events feed a ScrollBehavior, and ScrollTo feeds a
 * ScrollToBehavior. Both report positions through ChangePosition into SetContentOffset, which
 * moves ContentView, updates the scroll bars and raises Scroll. Optional horizontal and vertical
 * scroll nodes receive the viewport and content sizes; they are shown while scrolling, hidden when
 * a scroll finishes, and dragging one sets the offset directly. A TapBehaviour receives the same
 * touches in local coordinates, and Init fills in the viewport size and touchable area from bounds
 * when none were set.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.Input;
using Evtero.Utils;

namespace Evtero.Scene.V3.Widgets
{
    public class ScrollAreaNode : WidgetNode
    {
        /// <summary>
        /// Last touch sample of a drag in progress. It is null when no drag is active, and then
        /// move, up and cancel touches skip the scroll behaviour.
        /// </summary>
        private Touch _prevTouch;
        private TapBehaviour _tapBehaviour;
        private ScrollBehavior _scrollBehavior;
        private ScrollToBehavior _scrollToBehavior;
        private AbstractScrollNode _hBar;
        private AbstractScrollNode _vBar;
        private Size _viewPortSize;
        /// <summary>
        /// Set once a drag passes MoveThreshold. While it is set, ContentView has BlockEvents on,
        /// so its children stop receiving the drag.
        /// </summary>
        private bool _isScrolling;

        public static readonly PropertyMap PropertyMap;

        static ScrollAreaNode()
        {
            PropertyMap = RegisterProperties(new PropertyMap());
        }

        public static float DefaultWheelSensitivity = 1f;
        /// <summary>
        /// Compared against the squared distance from the touch start, so 225 means a 15-unit move.
        /// A move of (9, 12) gives 81 + 144 = 225, which is not over the threshold; (10, 12) gives
        /// 244 and starts scrolling.
        /// </summary>
        public static float DefaultMoveThreshold = 225f;

        public override PropertyMap GetPropertyMap() => PropertyMap;

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            // The key is registered as ViewPortSize with a capital P, unlike the C# property, so
            // data must use that spelling to reach ViewportSize.
            map.Register<ScrollAreaNode, Size>("ViewPortSize",
                (o, v) => o.ViewportSize = v,
                o => o.ViewportSize, default(Size));

            map.Register<ScrollAreaNode, Size>(nameof(ContentSize),
                (o, v) => o.ContentSize = v,
                o => o.ContentSize, default(Size));

            map.Register<ScrollAreaNode, Vector2D>(nameof(ContentOffset),
                (o, v) => o.ContentOffset = v,
                o => o.ContentOffset, default(Vector2D));

            return WidgetNode.RegisterProperties(map);
        }

        protected ContainerNode ContentView;
        public float WheelSensitivity;
        public float MoveThreshold;

        /// <summary>
        /// When true, the content follows the finger even before the move threshold is passed. When
        /// false, it stays put until the drag counts as scrolling.
        /// </summary>
        public bool ScrollOnClickEnabled = true;

        public event Action<Vector2D> Scroll;

        public ScrollAreaNode(Game game, Size contentSize, int capacity = 0) : base(game, capacity)
        {
            WheelSensitivity = DefaultWheelSensitivity;
            MoveThreshold = DefaultMoveThreshold;
            ContentView = new ContainerNode(game);
            // Content starts at the origin with the given size. Its BoundingRect size is what
            // ContentSize reads, and what the scroll behaviour and the bars use as the content
            // extent.
            ContentView.BoundingRect = new Rectangle(0, 0, contentSize.Width, contentSize.Height);
            AddChild(ContentView);
            // The behaviours are assigned through the properties rather than the fields, so their
            // event handlers get attached. At this point the viewport size is still the default
            // until Init or the ViewportSize setter supplies it.
            TapBehaviour = new DefaultTapBehaviour();

            ScrollBehaviour = new BounceableScrollBehavior(FramePulse);

            ScrollToBehaviour = new InterpolateScrollToBehavior(FramePulse);

            // At this point MoveThreshold equals this default, but later changes to MoveThreshold
            // do not reach the tap behaviour.
            TapBehaviour.Threshold = DefaultMoveThreshold;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            Init();
        }

        protected override Task OnInitializeAsync()
        {
            Init();
            return base.OnInitializeAsync();
        }

        private void Init()
        {
            // The viewport falls back in order: a value already set, then this node's own bounds,
            // then the parent's bounds. For example, a zero size, zero bounds and a 320x480 parent
            // give a 320x480 viewport.
            if (Size.IsValueZero(ref _viewPortSize))
            {
                _viewPortSize = BoundingRect.ToSize();
            }

            if (Size.IsValueZero(ref _viewPortSize) && _parent != null)
            {
                _viewPortSize = _parent.BoundingRect.ToSize();
            }

            // Only an empty touchable area is replaced, so an area set before initialization is
            // kept.
            if (Rectangle.IsValueEmpty(ref TouchableArea))
            {
                TouchableArea = new Rectangle(0, 0, _viewPortSize.Width, _viewPortSize.Height);
            }

            // Sizes are settled by now, so the bars and the scroll behaviour get their limits
            // refreshed from the final viewport and content sizes.
            UpdateScrollBarParams();

            if (_scrollBehavior != null)
            {
                var cntview = ContentView.BoundingRect.ToSize();
                _scrollBehavior.SetParams(ref _viewPortSize, ref cntview);
            }
        }

        public void AddContent(AbstractNode item)
        {
            if (item != null)
            {
                ContentView.AddChild(item);
            }
        }

        public void ScrollTo(Vector2D offset)
        {
            // Any running scroll is cancelled first so it cannot keep moving the content while the
            // animation runs from the current offset to the target.
            _scrollBehavior?.Cancel();
            _scrollToBehavior?.Begin(ContentOffset, offset);
        }

        public void RemoveContent(AbstractNode item, ComponentRemoveMode mode)
        {
            if (item != null)
            {
                ContentView.RemoveChild(item, mode);
            }
        }

        public Size ViewportSize
        {
            get => _viewPortSize;
            set
            {
                // Only a real change reaches ViewPortChanging, which subclasses can override.
                if (!Size.Equals(ref _viewPortSize, ref value))
                {
                    ViewPortChanging(in value);
                }
            }
        }

        public Size ContentSize
        {
            get => ContentView.BoundingRect.ToSize();
            set
            {
                var size = ContentView.BoundingRect.ToSize();
                if (!Size.Equals(ref size, ref value))
                {
                    ContentChanging(in value);
                }
            }
        }

        public Vector2D ContentOffset
        {
            // ContentView moves opposite to the offset: a position of (-30, -100) reads as offset
            // (30, 100).
            get => new Vector2D(-ContentView.TransformModel.position.X, -ContentView.TransformModel.position.Y);
            set
            {
                // Both behaviours are cancelled so that a direct set is not overwritten by a
                // scroll still running. SetContentOffset itself does not cancel, because the
                // behaviours call it on every step.
                _scrollBehavior?.Cancel();
                _scrollToBehavior?.Cancel();
                SetContentOffset(value);
            }
        }

        private void SetContentOffset(Vector2D offset)
        {
            ContentView.TransformModel.Position = new Vector2D(-offset.X, -offset.Y);
            UpdateScrollBars();
            Scroll?.Invoke(offset);
        }

        public TapBehaviour TapBehaviour
        {
            get => _tapBehaviour;
            set
            {
                // Handlers come off the old instance before the swap, so it no longer calls into
                // this node. A null value leaves no tap handling.
                if (_tapBehaviour != null)
                {
                    _tapBehaviour.PointTouch -= OnPointTouch;
                    _tapBehaviour.PointTouchUp -= OnPointTouchUp;
                }

                _tapBehaviour = value;

                if (_tapBehaviour != null)
                {
                    _tapBehaviour.PointTouch += OnPointTouch;
                    _tapBehaviour.PointTouchUp += OnPointTouchUp;
                }
            }
        }

        /// <summary>
        /// Overridable hooks for the tap behaviour's PointTouch and PointTouchUp; they do nothing
        /// here.
        /// </summary>
        protected virtual void OnPointTouch(Vector2D point)
        {
        }

        protected virtual void OnPointTouchUp(Vector2D point)
        {
        }

        protected override void ProceedToChildren(Event e)
        {
            //dispatch touch event to children in accord to scroll area touchable rect state
            if (e is AbstractPointerEvent pointerEvent)
            {
                // Pointer events for which IsInPoint fails are not forwarded to the children at
                // all, while non-pointer events always are.
                if (IsInPoint(pointerEvent.Touch.Location))
                {
                    base.ProceedToChildren(e);

                    //touch cleanup
                    if (e is AbstractTouchEvent)
                    {
                        e.Ignore();
                    }
                }
            }
            else
            {
                base.ProceedToChildren(e);
            }
        }

        public override void ProcessEvent(Event e)
        {
            // Touch events reaching this node are sent straight to ContentView and marked ignored
            // before the base handling runs.
            if (e is AbstractTouchEvent)
            {
                ContentView.SendEvent(e);
                e.Ignore();
            }
            
            base.ProcessEvent(e);
        }

        public override void DispatchEvent(Event e)
        {
            if (!Disabled)
            {
                //we accept Wheel event inside and send cancel event to content view, scrolling area must be a touchable node as well
                if (e is WheelEvent wheelEvent && IsInPoint(wheelEvent.Touch.Location))
                {
                    // Wheel input becomes a one-shot flick. Any drag in progress is dropped, the
                    // content children get a cancel, and Down followed by Up with a duration of 1
                    // hands the whole delta to the scroll behaviour.
                    if (_scrollBehavior != null)
                    {
                        _prevTouch = null;
                        ContentView.SendEvent(new CancelTouchEvent(wheelEvent.Touch));
                        ShowScrollBars();
                        var dt = WheelSensitivity * wheelEvent.WheelDelta;
                        var dty = dt;

                        // Up is called with dx then dy elsewhere, so here dty fills the x slot and
                        // dt the y slot. A wheel moves along its own axis unless the content fits
                        // that axis, and then along the other. With sensitivity 1, a vertical
                        // delta of 3, viewport height 400 and content height 300, dt becomes 0 and
                        // Up gets (3, 0), which scrolls horizontally. Any other direction keeps
                        // both deltas.
                        if (wheelEvent.Direction == Direction.vertical)
                        {
                            if (_viewPortSize.Height >= ContentView.BoundingRect.Height)
                                dt = 0;
                            else
                                dty = 0;
                        }
                        else if (wheelEvent.Direction == Direction.horizontal)
                        {
                            if (_viewPortSize.Width >= ContentView.BoundingRect.Width)
                                dty = 0;
                            else
                                dt = 0;
                        }

                        _scrollBehavior.Down(ContentView.TransformModel.position);
                        _scrollBehavior.Up(ContentView.TransformModel.position, dty, dt, 1);
                    }

                    // The wheel event is accepted even with no scroll behaviour, and the base
                    // dispatch still runs afterwards.
                    wheelEvent.Accept(this);
                }
            }

            base.DispatchEvent(e);
        }

        protected override void OnTouch(AbstractTouchEvent e)
        {
            //scroll behavior accept touch events

            if (e is TouchEvent touchEvent)
            {
                if (_scrollBehavior != null)
                {
                    // Start of a drag: the touch is remembered, the behaviour gets the current
                    // position, any ScrollTo animation stops, and the touch is captured by this
                    // node.
                    _prevTouch = touchEvent.Touch;
                    _scrollBehavior.Down(ContentView.TransformModel.position);
                    _isScrolling = false;
                    _scrollToBehavior?.Cancel();
                    touchEvent.Capture(this);
                }
            }
            else if (e is MoveEvent moveEvent)
            {
                if (_prevTouch != null)
                {
                    // dx and dy are the step since the previous sample, while the threshold check
                    // below uses the whole displacement from the touch start.
                    float dx = moveEvent.MoveTouch.Location.X - _prevTouch.Location.X;
                    float dy = moveEvent.MoveTouch.Location.Y - _prevTouch.Location.Y;

                    if (!_isScrolling)
                    {
                        var cpt = moveEvent.Touch.Location;
                        var tp = moveEvent.MoveTouch.Location;
                        var x = cpt.X - tp.X;
                        var y = cpt.Y - tp.Y;

                        _isScrolling = x * x + y * y > MoveThreshold;

                        if (_isScrolling)
                        {
                            // Once the drag counts as scrolling, the children get a cancel for
                            // their touch and stop receiving events until the touch ends, and the
                            // bars are shown.
                            ContentView.SendEvent(new CancelTouchEvent(moveEvent.Touch));
                            //block content view child dispatching
                            ContentView.BlockEvents = true;
                            ShowScrollBars();
                        }
                    }

                    if (ScrollOnClickEnabled || _isScrolling)
                    {
                        _scrollBehavior.Move(ContentView.TransformModel.position, dx, dy,
                            moveEvent.MoveTouch.Time - _prevTouch.Time);
                    }

                    // Advancing the sample keeps dx and dy incremental.
                    _prevTouch = moveEvent.MoveTouch;
                }
            }
            else if (e is UpEvent upEvent)
            {
                if (_prevTouch != null)
                {
                    var dx = upEvent.UpTouch.Location.X - _prevTouch.Location.X;
                    var dy = upEvent.UpTouch.Location.Y - _prevTouch.Location.Y;
                    // The final segment, from the last sample to the release point, is handed to
                    // Up along with its time. State is then reset and the children are unblocked.
                    _scrollBehavior.Up(ContentView.TransformModel.position, dx, dy,
                        upEvent.UpTouch.Time - _prevTouch.Time);
                    _prevTouch = null;
                    _isScrolling = false;
                    ContentView.BlockEvents = false;
                }
            }
            else if (e is CancelTouchEvent cancelTouchEvent)
            {
                if (_prevTouch != null)
                {
                    // A cancel ends the drag with zero movement and zero time.
                    _scrollBehavior.Up(ContentView.TransformModel.position, 0, 0, 0);
                    _prevTouch = null;
                    _isScrolling = false;
                    ContentView.BlockEvents = false;
                }
            }

            if (_tapBehaviour != null)
            {
                if (e is TouchEvent)
                {
                    // The tap behaviour runs regardless of scrolling. Each world touch location is
                    // mapped into this node's local space through the inverse world transform.
                    var point = new Vector2D(e.Touch.Location);
                    TransformOrigin2D.InvertTransformVector(ref TransformModel.WorldTransform, ref point, out var tp);
                    _tapBehaviour.OnDown(tp);
                }
                else if (e is MoveEvent tapMoveEvent)
                {
                    var point = new Vector2D(tapMoveEvent.Touch.Location);
                    TransformOrigin2D.InvertTransformVector(ref TransformModel.WorldTransform, ref point,
                        out var src);

                    var movePoint = new Vector2D(tapMoveEvent.MoveTouch.Location);
                    TransformOrigin2D.InvertTransformVector(ref TransformModel.WorldTransform, ref movePoint,
                        out var dst);

                    _tapBehaviour.OnMove(src, dst);
                }
                else if (e is UpEvent tapUpEvent)
                {
                    var point = new Vector2D(tapUpEvent.UpTouch.Location);
                    TransformOrigin2D.InvertTransformVector(ref TransformModel.WorldTransform, ref point, out var tp);
                    _tapBehaviour.OnUp(tp);
                }
                else if (e is CancelTouchEvent)
                {
                    var point = new Vector2D(e.Touch.Location);
                    TransformOrigin2D.InvertTransformVector(ref TransformModel.WorldTransform, ref point, out var tp);
                    _tapBehaviour.OnCancel(tp);
                }
            }

            // Every touch event is accepted here, whether it was handled or not.
            e.Accept(this);
        }

        public ScrollBehavior ScrollBehaviour
        {
            get => _scrollBehavior;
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
                    // The new behaviour gets the current viewport and content sizes before its
                    // events are attached.
                    var cntview = ContentView.BoundingRect.ToSize();
                    _scrollBehavior.SetParams(ref _viewPortSize, ref cntview);
                    _scrollBehavior.ChangePosition += SetContentOffset;
                    _scrollBehavior.ScrollFinished += OnScrollFinished;
                }
            }
        }

        public ScrollToBehavior ScrollToBehaviour
        {
            get => _scrollToBehavior;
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

        private void OnScrollFinished()
        {
            // Snaps the content to whole units when motion ends, then hides the bars.
            ContentView.TransformModel.Position = new Vector2D(
                MathHelper.Round(ContentView.TransformModel.position.X),
                MathHelper.Round(ContentView.TransformModel.position.Y));

            HideScrollBars();
        }

        public AbstractScrollNode HorizontalBar
        {
            get => _hBar;
            set
            {
                if (_hBar != null)
                {
                    _hBar.Dragging -= _hBar_Dragging;
                }

                _hBar = value;

                if (_hBar != null)
                {
                    _hBar.Dragging += _hBar_Dragging;
                }

                // Before initialization the viewport may still be unset; Init refreshes the bar
                // parameters itself.
                if (IsInitialized)
                    UpdateScrollBarParams();
            }
        }

        public AbstractScrollNode VerticalBar
        {
            get => _vBar;
            set
            {
                if (_vBar != null)
                {
                    _vBar.Dragging -= _vBar_Dragging;
                }

                _vBar = value;

                if (_vBar != null)
                {
                    _vBar.Dragging += _vBar_Dragging;
                }

                if (IsInitialized)
                    UpdateScrollBarParams();
            }
        }

        private void _hBar_Dragging(float xoffset)
        {
            // Clamps to 0 through content width minus viewport width. Content 1000 and viewport
            // 400 give a maximum of 600, so 650 becomes 600 and -20 becomes 0. With content 300
            // and viewport 400 the maximum is -100, and the second check lifts any value to 0. The
            // vertical offset is kept, and the ContentOffset setter cancels running scrolls.
            int maxOffset = ContentView.BoundingRect.Width - (int) _viewPortSize.Width;
            if (xoffset > maxOffset)
                xoffset = maxOffset;
            if (xoffset < 0)
                xoffset = 0;
            ContentOffset = new Vector2D(MathHelper.Round(xoffset), -ContentView.TransformModel.position.Y);
        }

        private void _vBar_Dragging(float yoffset)
        {
            // Same clamping on the vertical axis, keeping the horizontal offset.
            int maxOffset = ContentView.BoundingRect.Height - (int) _viewPortSize.Height;
            if (yoffset > maxOffset)
                yoffset = maxOffset;
            if (yoffset < 0)
                yoffset = 0;
            ContentOffset = new Vector2D(-ContentView.TransformModel.position.X, MathHelper.Round(yoffset));
        }

        private void UpdateScrollBars()
        {
            if (_hBar != null)
            {
                // Only the position changes here; sizes are pushed by UpdateScrollBarParams.
                _hBar.NumericBar.ContentPosition = -ContentView.TransformModel.position.X;
            }

            if (_vBar != null)
            {
                _vBar.NumericBar.ContentPosition = -ContentView.TransformModel.position.Y;
            }
        }

        private void ShowScrollBars()
        {
            _hBar?.Show();
            _vBar?.Show();
        }

        private void HideScrollBars()
        {
            _hBar?.Hide();
            _vBar?.Hide();
        }

        private void UpdateScrollBarParams()
        {
            if (_hBar != null)
            {
                // Each bar gets the offset, visible length and content length on its axis, for
                // example offset 200, viewport 400 and content 1000 for the horizontal bar.
                _hBar.NumericBar.SetContentParameters(-ContentView.TransformModel.position.X,
                    _viewPortSize.Width, ContentView.BoundingRect.Width);
            }

            if (_vBar != null)
            {
                _vBar.NumericBar.SetContentParameters(-ContentView.TransformModel.position.Y,
                    _viewPortSize.Height, ContentView.BoundingRect.Height);
            }
        }

        protected virtual void ViewPortChanging(in Size size)
        {
            // Stores the new size, then refreshes the limits of the bars and the scroll behaviour;
            // the content offset is left where it is.
            _viewPortSize = size;
            UpdateScrollBarParams();

            if (_scrollBehavior != null)
            {
                var cntview = ContentView.BoundingRect.ToSize();
                _scrollBehavior.SetParams(ref _viewPortSize, ref cntview);
            }
        }

        protected virtual void ContentChanging(in Size size)
        {
            // Content bounds are rebuilt at the origin. The ContentView position, which holds the
            // offset, is left unchanged.
            ContentView.BoundingRect = new Rectangle(0, 0, size.Width, size.Height);

            UpdateScrollBarParams();

            if (_scrollBehavior != null)
            {
                var cntview = ContentView.BoundingRect.ToSize();
                _scrollBehavior.SetParams(ref _viewPortSize, ref cntview);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Both behaviours are cancelled before the base disposal runs.
                _scrollToBehavior?.Cancel();
                _scrollBehavior?.Cancel();
            }
            
            base.Dispose(disposing);
        }
    }
}
