/*
 * Turns a finishing action or sound into a callback chain. Callbacks added with Then wait until
 * the action's Done or the sound's finish event fires once, and run immediately after that, or at
 * once when the invoker was built empty.
 */
using System;
using ZALVETIA.Machines.Minigame.Common;
using ZALVETIA.Machines.Minigame.Fluent.Core.Engine;
using ZALVETIA.Machines.Sound;
using Evtero.Actions;
using Evtero.Ext.Utils;

namespace ZALVETIA.Machines.Minigame.Fluent
{
    public class EvteroOnDoneInvoker : IOnDoneInvoker
    {
        /// <summary>
        /// Starts as a no-op, so invoking it never meets a null delegate.
        /// </summary>
        private event Action OnDone = () => { };
        private bool isEmpty = false;

        public EvteroOnDoneInvoker(AbstractAction action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            // The fire-once handler runs the queued callbacks and then marks the invoker done, so
            // later Then calls run at once.
            EventUtils.SubscribeFireOnceEvent(x => action.Done += x, x => action.Done -= x, () =>
                                                {
                                                    OnDone();
                                                    isEmpty = true;
                                                });
        }

        public EvteroOnDoneInvoker(Sound.Sound song)
        {
            if (song == null)
            {
                throw new ArgumentNullException("song");
            }

            EventUtils.SubscribeFireOnceEvent(x => song.OnPlayingFinished += x, x => song.OnPlayingFinished -= x, () =>
                                                {
                                                    OnDone();
                                                    isEmpty = true;
                                                });
        }

        /// <summary>
        /// Already complete: Then runs each callback immediately.
        /// </summary>
        public EvteroOnDoneInvoker()
        {
           isEmpty = true;
        }

        public IOnDoneInvoker Then(Action action)
        {
            if (isEmpty)
            {
                action();
            }
            else OnDone += action;
            return this;
        }
    }
}
