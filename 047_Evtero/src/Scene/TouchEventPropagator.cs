/*
 * Routes input events through a scene layer with pluggable strategies. DefaultEventPropagator
 * tries the touch and key strategies first, each of which may claim the event, then sends the
 * event down from the root, and afterwards lets the pointer strategy turn the result into hover
 * changes. The touch strategy captures whichever component accepts a TouchEvent and sends later
 * touch events straight to it, and the key strategy sends keys to the open soft input's receiver.
 * Captured and hovered components are held weakly, so they can be collected.
 */
using Evtero;
using Evtero.Components;
using Evtero.Events;
using System;

namespace Evtero.Scene
{
    public class TouchEventPropagatorStrategy<TComponent> : IPropagatorStrategy<TComponent, AbstractTouchEvent>
        where TComponent : GameComponent
    {
        private readonly WeakReference<TComponent> _touchAccepter;

        public TouchEventPropagatorStrategy()
        {
            _touchAccepter = new WeakReference<TComponent>(null);
        }

        public bool ProcessEvent(TComponent root, ISceneLayer<TComponent> sceneLayer, AbstractTouchEvent touchEvent)
        {
            // A TouchEvent goes through normal dispatch from the root and decides the capture; any
            // other touch event goes to whichever component accepted it.
            if (touchEvent is TouchEvent te)
            {
                sceneLayer.SendEvent(root, te);

                if (te.IsAccepted)
                {
                    // The cast throws if the accepter is not a TComponent.
                    _touchAccepter.SetTarget((TComponent)te.Accepter);
                }
                else
                {
                    _touchAccepter.SetTarget(null);
                }
                // Returning true tells DefaultEventPropagator the event is handled, so it skips
                // its own dispatch.
                return true;
            }
            else
            {
                if (_touchAccepter.TryGetTarget(out var touchAccepter))
                {
                    // A captured component under another root gets nothing, but the event still
                    // counts as handled.
                    if (sceneLayer.GetRoot(touchAccepter) == root)
                    {
                        sceneLayer.ProcessEvent(touchAccepter, touchEvent);
                    }
                    return true;
                }
            }

            // No live capture, so the propagator falls back to ordinary dispatch.
            return false;
        }
    }

    public class PointerEventPropagatorStrategy<TComponent> : IPropagatorStrategy<TComponent, PointerMoveEvent>
        where TComponent : GameComponent
    {
        private readonly WeakReference<TComponent> _hovered;

        public PointerEventPropagatorStrategy()
        {
            _hovered = new WeakReference<TComponent>(null);
        }

        public bool ProcessEvent(TComponent root, ISceneLayer<TComponent> sceneLayer, PointerMoveEvent pointerMoveEvent)
        {
            // Runs after ordinary dispatch, so Accepter holds the component under the pointer, if
            // any.
            if (pointerMoveEvent.IsAccepted)
            {
                var accepted = (TComponent)pointerMoveEvent.Accepter;
                _hovered.TryGetTarget(out var current);
                // Hover events go out only when the hovered component changes: the old one gets a
                // leave event, then the new one an enter event, and the platform pointer type is
                // taken from each event after handling.
                if (accepted != current)
                {
                    if (current != null)
                    {
                        var hover = new HoverEvent(false);
                        sceneLayer.ProcessEvent(current, hover);
                        current.Game.Platform.TouchPanel.PointerType = hover.PointerType;
                    }
                    _hovered.SetTarget(accepted);
                    if (accepted != null)
                    {
                        var hover = new HoverEvent(true);
                        sceneLayer.ProcessEvent(accepted, hover);
                        accepted.Game.Platform.TouchPanel.PointerType = hover.PointerType;
                    }
                    else
                    {
                        // An accepted event without an accepter resets the pointer type.
                        root.Game.Platform.TouchPanel.PointerType = Input.PointerType.None;
                    }
                }
            }
            else
            {
                _hovered.TryGetTarget(out var current);
                if (current != null)
                {
                    var hover = new HoverEvent(false);
                    sceneLayer.ProcessEvent(current, hover);
                    root.Game.Platform.TouchPanel.PointerType = hover.PointerType;
                }
                else
                {
                    root.Game.Platform.TouchPanel.PointerType = Input.PointerType.None;
                }
                // Not accepted, so the previous hover is left and cleared.
                _hovered.SetTarget(null);
            }
            return true;
        }
    }

    public class KeyEventPropagatorStrategy<TComponent> : IPropagatorStrategy<TComponent, KeyEvent>
        where TComponent : GameComponent
    {
        private readonly Evtero.Input.ISoftInput _softInput;

        public KeyEventPropagatorStrategy(Evtero.Input.ISoftInput softInput)
        {
            _softInput = softInput;
        }

        public bool ProcessEvent(TComponent root, ISceneLayer<TComponent> sceneLayer, KeyEvent keyEvent)
        {
            // Keys are claimed only while the soft input is open and its receiver is a TComponent
            // under this root; otherwise they go through ordinary dispatch.
            if (_softInput.IsOpened)
            {
                if (_softInput.Receiver is TComponent component)
                {
                    if (sceneLayer.GetRoot(component) == root)
                    {
                        sceneLayer.ProcessEvent(component, keyEvent);
                        return true;
                    }
                }
            }

            return false;
        }
    }


    public class DefaultEventPropagator<T> where T : GameComponent
    {
        public IPropagatorStrategy<T, AbstractTouchEvent> TouchEventStrategy;
        public IPropagatorStrategy<T, PointerMoveEvent> PointerEventStrategy;
        public IPropagatorStrategy<T, KeyEvent> KeyEventStrategy;
        private readonly ISceneLayer<T> _sceneLayer;
        public T Root;

        public DefaultEventPropagator(T root, ISceneLayer<T> sceneLayer)
        {
            _sceneLayer = sceneLayer;
            Root = root;
        }

        public void SendEvent(Event e)
        {
            // Events are dropped while there is no root or the root's InUpdateRenderLoop is false.
            if (!(Root is null) && Root.InUpdateRenderLoop)
            {
                if (!(TouchEventStrategy is null))
                {
                    if (e is AbstractTouchEvent te)
                    {
                        if (TouchEventStrategy.ProcessEvent(Root, _sceneLayer, te))
                            return;
                    }
                }

                if (!(KeyEventStrategy is null))
                {
                    if (e is KeyEvent ke)
                    {
                        if (KeyEventStrategy.ProcessEvent(Root, _sceneLayer, ke))
                            return;
                    }
                }

                // Reached only when no strategy claimed the event, so pointer move events reach
                // the pointer strategy after this dispatch.
                _sceneLayer.SendEvent(Root, e);

                if (!(PointerEventStrategy is null))
                {
                    if (e is PointerMoveEvent pme)
                    {
                        PointerEventStrategy.ProcessEvent(Root, _sceneLayer, pme);
                    }
                }
            }
        }
    }
}
