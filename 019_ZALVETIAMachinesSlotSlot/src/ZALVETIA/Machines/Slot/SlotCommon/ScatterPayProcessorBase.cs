using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Scatter;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// A paying scatter's game: its win written on the scene placed over the scatters, shown for the
    /// flying text's time, then ended with that win.
    /// </summary>
    public abstract class ScatterPayProcessorBase : AbstractScatterGame
    {
        /// <summary>The scatter pay's scene that a machine loads unless given another name.</summary>
        public const string DefaultAnimObjectPath = "slot/scatter_pay.object";

        protected readonly MachineEnvironment _environment;
        protected readonly FooterComponent _footer;
        protected readonly Game _game;
        protected readonly ScatterType _scatterType;

        protected string _animObjectPath = DefaultAnimObjectPath;
        protected float _flyingTextTime = 1000f;
        protected readonly List<int> _columns = new List<int>();
        protected readonly List<int> _rows = new List<int>();
        protected BitmapTextSceneObject _scatterPayText;
        protected ActionActivator _flyingObjActivator;

        private long _win;

        protected ScatterPayProcessorBase(MachineEnvironment env, FooterComponent footerComponent, Game game, ScatterType scatterType)
        {
            _environment = env;
            _footer = footerComponent;
            _game = game;
            _scatterType = scatterType;
        }

        /// <summary>The scatters' places, (reel, row) each, in the view's order.</summary>
        public List<Tuple<int, int>> Positions { get; protected set; } = new List<Tuple<int, int>>();

        public override void Start(long win)
        {
            _win = win;
            if (_scatterPayText != null)
            {
                _scatterPayText.GetFormattedTextLine().Text = ((double)win).StringSeparatedByCommaFromNumber();
            }

            OnFlyObjectReady();
        }

        /// <summary>The win's text is shown for the flying text's time, then the game ends.</summary>
        protected virtual void OnFlyObjectReady()
        {
            _flyingObjActivator = new ActionActivator(_game.FramePulse, new EmptyIntervalAction(_flyingTextTime));
            _flyingObjActivator.Ended += OnScatterEnded;
            _flyingObjActivator.Start();
        }

        /// <summary>The scene leaves the slot and the game ends with its win.</summary>
        protected void OnScatterEnded()
        {
            if (_flyingObjActivator != null)
            {
                _flyingObjActivator.Ended -= OnScatterEnded;
            }

            Scene?.RemoveFromParentAndDispose();
            OnEnded(_win);
        }
    }
}
