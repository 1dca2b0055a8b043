/*
 * An interactive scene control that keeps widget state flags, decides whether a world point lies
 * over it, and turns incoming events into touch, hover and generic callbacks. DispatchEvent is the
 * entry point. For an enabled widget it hit-tests the primary touch and tracks touch capture, so a
 * gesture keeps being delivered after leaving the area. Public flags changed through the
 * properties and Set/UnsetStateBits raise StateChanged, while internal touch flags raise nothing.
 * Hit testers follow the node's initialize and deinitialize calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Dev;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Input;
using Evtero.Scene.HitTester;

namespace Evtero.Scene.V3.Widgets
{
	public class WidgetNode : ControlNode
	{
		/// <summary>
		/// A static default copied into HoverPointerType at construction, so changing it affects
		/// only widgets created afterwards.
		/// </summary>
		public static PointerType DefaultHoverPointerType = PointerType.Hand;

		public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

		public PointerType NormalPointerType;

		public PointerType HoverPointerType;

		/// <summary>
		/// Hit area in the node's local coordinates; a world point is inverse-transformed before it
		/// is tested against this rectangle.
		/// </summary>
		public Rectangle TouchableArea;

		private readonly IList<AbstractHitTester> _hitTesters;

		private WidgetState _states;

		private WidgetInternalState _internalStates;

		public bool Disabled
		{
			get
			{
				return (_states & WidgetState.Disabled) != 0;
			}
			set
			{
				if (value)
				{
					// Disabling is built as one new value so StateChanged fires at most once:
					// focus is dropped, Disabled is set and any touch capture is released.
					WidgetState states = _states;
					states &= ~WidgetState.Focused;
					states |= WidgetState.Disabled;
					UnsetInternalStateBits(WidgetInternalState.CaptureTouch);
					WidgetState = states;
				}
				else
				{
					UnsetStateBits(WidgetState.Disabled);
				}
			}
		}

		public bool Hover
		{
			get
			{
				return (_states & WidgetState.Hover) != 0;
			}
			set
			{
				if (value)
				{
					SetStateBits(WidgetState.Hover);
				}
				else
				{
					UnsetStateBits(WidgetState.Hover);
				}
			}
		}

		public bool Checked
		{
			get
			{
				return (_states & WidgetState.Checked) != 0;
			}
			set
			{
				if (value)
				{
					SetStateBits(WidgetState.Checked);
				}
				else
				{
					UnsetStateBits(WidgetState.Checked);
				}
			}
		}

		public WidgetState WidgetState
		{
			get
			{
				return _states;
			}
			set
			{
				// Assigning an equal value does nothing, so SetStateBits with bits already set
				// raises no event.
				if (_states != value)
				{
					_states = value;
					if (StateChanged != null)
					{
						StateChanged((int)_states);
					}
				}
			}
		}

		protected bool CaptureTouch
		{
			get
			{
				return (_internalStates & WidgetInternalState.CaptureTouch) != 0;
			}
			set
			{
				if (value)
				{
					SetInternalStateBits(WidgetInternalState.CaptureTouch);
				}
				else
				{
					UnsetInternalStateBits(WidgetInternalState.CaptureTouch);
				}
			}
		}

		public bool AcceptTouch
		{
			get
			{
				return (_internalStates & WidgetInternalState.AcceptTouch) != 0;
			}
			set
			{
				if (value)
				{
					SetInternalStateBits(WidgetInternalState.AcceptTouch);
				}
				else
				{
					UnsetInternalStateBits(WidgetInternalState.AcceptTouch);
				}
			}
		}

		public override PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}

		protected static PropertyMap RegisterProperties(PropertyMap map)
		{
			map.Register("TouchArea", delegate(WidgetNode o, Rectangle v)
			{
				o.TouchableArea = v;
			}, (WidgetNode o) => o.TouchableArea, default(Rectangle));
			map.Register("Touchable", delegate(WidgetNode o, bool v)
			{
				// Touchable is stored inverted as Disabled, so its default of true means enabled.
				o.Disabled = !v;
			}, (WidgetNode o) => !o.Disabled, true);
			map.Register("AcceptTouch", delegate(WidgetNode o, bool v)
			{
				o.AcceptTouch = v;
			}, (WidgetNode o) => o.AcceptTouch, false);
			map.Register("HoverPointerType", delegate(WidgetNode o, int v)
			{
				o.HoverPointerType = (PointerType)v;
			}, (WidgetNode o) => (int)o.HoverPointerType, 0);
			map.Register("NormalPointerType", delegate(WidgetNode o, int v)
			{
				o.NormalPointerType = (PointerType)v;
			}, (WidgetNode o) => (int)o.NormalPointerType, 0);
			return AbstractNode.RegisterProperties(map);
		}

		public event Action<int> StateChanged;

		public event Action<WidgetNode, AbstractTouchEvent> TouchEvent;

		public event Action<WidgetNode, Event> EventOccured;

		public WidgetNode(Game game, int capacity = 0)
			: base(game, capacity)
		{
			_states = WidgetState.Normal;
			_hitTesters = new List<AbstractHitTester>();
			HoverPointerType = DefaultHoverPointerType;
		}

		public void AddHitTester(AbstractHitTester item)
		{
			_hitTesters.Add(item);
		}

		public void RemoveHitTester(AbstractHitTester item)
		{
			_hitTesters.Remove(item);
		}

		protected override void OnInitialize()
		{
			// Testers are initialized in list order before the base node; AddHitTester itself
			// initializes nothing.
			for (int i = 0; i < _hitTesters.Count; i++)
			{
				_hitTesters[i].Initialize();
			}
			base.OnInitialize();
		}

		protected override async Task OnInitializeAsync()
		{
			for (int i = 0; i < _hitTesters.Count; i++)
			{
				await _hitTesters[i].InitializeAsync();
			}
			await base.OnInitializeAsync();
		}

		protected override void OnDeinitialize()
		{
			for (int i = 0; i < _hitTesters.Count; i++)
			{
				_hitTesters[i].Deinitialize();
			}
			base.OnDeinitialize();
		}

		protected void SetInternalStateBits(WidgetInternalState state)
		{
			_internalStates |= state;
		}

		protected void UnsetInternalStateBits(WidgetInternalState state)
		{
			_internalStates &= ~state;
		}

		public void SetStateBits(WidgetState state)
		{
			WidgetState = _states | state;
		}

		public void UnsetStateBits(WidgetState state)
		{
			WidgetState = _states & ~state;
		}

		public bool IsInPoint(Point worldPoint)
		{
			Vector2D a = new Vector2D(worldPoint);
			Vector2D v;
			// The world point is mapped into local space. If the transform cannot be inverted, the
			// point counts as outside.
			if (TransformOrigin2D.TryInvertTransformVector(ref TransformModel.WorldTransform, ref a, out v) && Rectangle.Contains(ref TouchableArea, ref v))
			{
				// With no active tester the rectangle test alone decides. Otherwise active testers
				// run in order until one returns true, and the last answer is returned. For
				// example, A false then B true gives true, while a single false tester gives
				// false.
				bool result = true;
				for (int i = 0; i < _hitTesters.Count; i++)
				{
					AbstractHitTester hitTester = _hitTesters[i];
					if (!hitTester.Active)
					{
						continue;
					}
					result = hitTester.HitTest(v, a);
					if (result)
					{
						break;
					}
				}
				return result;
			}
			return false;
		}

		public override void DispatchEvent(Event e)
		{
			if (!Disabled)
			{
				AbstractPointerEvent pointerEvent = e as AbstractPointerEvent;
				if (pointerEvent != null)
				{
					Touch touch = pointerEvent.Touch;
					// Only the primary touch is hit-tested and can change capture.
					if (touch.IsPrimary)
					{
						bool isInPoint = IsInPoint(touch.Location);
						AbstractTouchEvent touchEvent = e as AbstractTouchEvent;
						if (touchEvent != null)
						{
							if (e is TouchEvent)
							{
								// A TouchEvent resets capture to whether its location is inside,
								// and later touch events are then delivered even outside the area.
								CaptureTouch = isInPoint;
							}
							// Delivered while captured or inside: OnTouch may accept the event,
							// then the TouchEvent handlers run.
							if (CaptureTouch || isInPoint)
							{
								OnTouch(touchEvent);
								DoTouchEvent(touchEvent);
							}
							// Capture is released only after the up or cancel event has been
							// delivered, so that final event still reaches the handlers outside
							// the area.
							if (e is UpEvent || e is CancelTouchEvent)
							{
								CaptureTouch = false;
							}
						}
						if (e is PointerMoveEvent && isInPoint)
						{
							e.Accept(this);
						}
					}
				}
				HoverEvent hoverEvent = e as HoverEvent;
				if (hoverEvent != null)
				{
					// The pointer type sent with the accept depends on whether hover began or
					// ended.
					Hover = hoverEvent.Hover;
					hoverEvent.Accept(this, hoverEvent.Hover ? HoverPointerType : NormalPointerType);
				}
			}
			DoEvent(e);
		}

		protected virtual void OnTouch(AbstractTouchEvent e)
		{
			// The event is accepted only when AcceptTouch is set; subclasses can override this
			// choice.
			if (AcceptTouch)
			{
				e.Accept(this);
			}
		}

		protected void DoTouchEvent(AbstractTouchEvent e)
		{
			if (this.TouchEvent != null)
			{
				this.TouchEvent(this, e);
			}
		}

		protected void DoEvent(Event e)
		{
			if (this.EventOccured != null)
			{
				this.EventOccured(this, e);
			}
		}

		[Conditional("DEBUG")]
		private void DebugDrawTouchArea(RenderContext renderContext)
		{
			if (!Rectangle.IsValueEmpty(ref TouchableArea) && DebugOptions.DrawTouchArea)
			{
				// The quad starts at the world position, then the touch area's offset, transformed
				// by the world matrix, is added to it.
				RectangleF dest = new RectangleF(TransformModel.WorldTransform.Position.X, TransformModel.WorldTransform.Position.Y, TouchableArea.Width, TouchableArea.Height);
				Vector2D v = new Vector2D(TouchableArea.X, TouchableArea.Y);
				Matrix2D.Multiply(ref TransformModel.WorldTransform.Transform, ref v, out v);
				dest.X += v.X;
				dest.Y += v.Y;
				if (!DebugOptions.TouchAreaColors.TryGetValue(this, out var value))
				{
					value = DebugOptions.DefaultTouchAreaColor;
				}
				IQuadBatch quadBatch = renderContext.QuadBatch;
				quadBatch.BeginBatch(null);
				quadBatch.AddQuad(ref dest, 0f, 0f, 1f, 1f, ref TransformModel.WorldTransform.Origin, ref TransformModel.WorldTransform.Transform, ref value);
			}
		}
	}
}
