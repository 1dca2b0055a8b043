/*
 * Base for buttons that keeps a ButtonState bit set for the checked and hover states and tracks a
 * primary touch that began on the button. Down and Hover read and set single bits through
 * SetStateBits and UnsetStateBits. Every change goes through the ButtonState setter, which raises
 * the change events. DispatchEvent routes captured touch events to OnTouch, accepts pointer moves
 * over the button and applies hover events.
 */
using System;
using Evtero.Components;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.Scene.V2.Widgets;

namespace Evtero.Scene.V2.Widgets
{
    public abstract class AbstractButton : SceneObject
    {
        public static new readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        private ButtonState _states;

        private bool _capture;

        public event Action Clicked;

        public event Action<bool> StateChanged;

        public event Action<int> StateChanged2;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected new static PropertyMap RegisterProperties(PropertyMap map)
        {
            // Down is the Checked bit, so setting it from data raises the same events as setting
            // it from code.
            map.Register<AbstractButton, bool>("Down",
                (o, v) => o.Down = v, o => o.Down, false);
            return SceneObject.RegisterProperties(map);
        }

        protected AbstractButton(Game game)
            : base(game)
        {
            _states = ButtonState.Normal;
            IsTouchable = true;
        }

        public bool Down
        {
            get { return (_states & ButtonState.Checked) != 0; }
            set
            {
                if (value)
                    SetStateBits(ButtonState.Checked);
                else
                    UnsetStateBits(ButtonState.Checked);
            }
        }

        public bool Hover
        {
            get { return (_states & ButtonState.Hover) != 0; }
            set
            {
                if (value)
                    SetStateBits(ButtonState.Hover);
                else
                    UnsetStateBits(ButtonState.Hover);
            }
        }

        public ButtonState ButtonState
        {
            get { return _states; }
            set
            {
                if (_states != value)
                {
                    // StateChanged fires only when the Checked bit flips, and before _states is
                    // updated, so its handlers still read the old state. StateChanged2 follows
                    // with the full new value as int. Going from Hover to Hover plus Checked
                    // raises both, while toggling only Hover raises just StateChanged2.
                    bool down = (value & ButtonState.Checked) != 0;
                    if (down != ((_states & ButtonState.Checked) != 0))
                    {
                        if (StateChanged != null)
                            StateChanged(down);
                    }

                    _states = value;
                    if (StateChanged2 != null)
                        StateChanged2((int) _states);
                }
            }
        }

        public void SetStateBits(ButtonState state)
        {
            ButtonState = _states | state;
        }

        public void UnsetStateBits(ButtonState state)
        {
            ButtonState = _states & ~state;
        }

        public void DoClick()
        {
            if (Clicked != null)
                Clicked();
        }

        public override void DispatchEvent(Event e)
        {
            if (IsTouchable)
            {
                var pointerEvent = e as AbstractPointerEvent;
                if (pointerEvent != null)
                {
                    var touch = pointerEvent.Touch;
                    // Non-primary touches are ignored.
                    if (touch.IsPrimary)
                    {
                        var hit = IsInPoint(touch.Location);
                        var tEvent = e as AbstractTouchEvent;

                        // handle capturing
                        if (tEvent != null)
                        {
                            // A touch start sets capture to whether it landed on the button, so a
                            // touch that begins elsewhere is not delivered here even if it later
                            // moves over the button.
                            if (tEvent is TouchEvent || tEvent is LongTouchEvent)
                            {
                                _capture = hit;
                            }

                            // While captured, every touch event reaches OnTouch even outside the
                            // bounds, including the final up or cancel, because capture is
                            // released only after this call.
                            if (_capture)
                            {
                                OnTouch(tEvent);
                            }

                            if (tEvent is UpEvent || tEvent is CancelTouchEvent)
                            {
                                _capture = false;
                            }
                        }

                        // Moves are accepted only when they are over the button.
                        if (e is PointerMoveEvent && hit)
                            e.Accept(this);
                    }
                }

                var hoverEvent = e as HoverEvent;
                if (hoverEvent != null)
                {
                    // Hover events are accepted whether hover turns on or off.
                    Hover = hoverEvent.Hover;
                    hoverEvent.Accept(this);
                }
            }
        }
    }
}
