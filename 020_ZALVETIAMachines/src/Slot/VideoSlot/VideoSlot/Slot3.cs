using System;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Scene.V2;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Screen;
using ZALVETIA.Machines.Sound;
using ZALVETIA.Machines.VideoSlot.VideoSlot;

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
    /// <summary>
    /// Video slot 3's slot (VideoSlot3 is its only user): the common slot with its respins'
    /// background (the slot scene's respin.sprite, named as the free spins' machinefree.sprite: an invented id) and
    /// its scatter bonus's show. From the scatter's start the slot has the scatter's own sounds (its package's
    /// slot/scatter sounds, an invented path) until the plug-in closes the bonus's popup; once the server has named
    /// the bonus's prizes, the scatter line's videos play with the scatter's sound for two seconds (an invented
    /// length), then ScatterFinishedEvent tells the plug-in, which shows the prizes' popup.
    /// </summary>
    public class Slot3 : ZALVETIA.Machines.VideoSlot.VideoSlot.Slot
    {
        private const int ScatterShowDuration = 2000;

        private string _packageName;
        private ISoundManager _scatterSoundManager;
        private ActionActivator _scatterShow;

        public event Action ScatterFinishedEvent;

        public Slot3(SlotsGame game, IContentManager commonContentManager, IDispatcher dispatcher)
            : base(game, commonContentManager, dispatcher)
        {
        }

        public SceneObject RespinBg { get; private set; }

        public override void Init(string packageName, int gameSubTypeId)
        {
            base.Init(packageName, gameSubTypeId);
            _packageName = packageName;
            RespinBg = Scene.FindById<SceneObject>("respin.sprite");
        }

        public void OnStartScatter()
        {
            DisposeScatterSoundManager();
            _scatterSoundManager = BaseSoundManager.Manager(m_game, StateType.Restorable, new PackageInfo(_packageName, "slot/scatter"));
        }

        public void ShowScatterResult(ScatterMiniGameMessage response, SpinResult spinResult, IScattterAction action)
        {
            action.Line?.StartVideo();
            _scatterSoundManager?.Play("scatter");
            var show = new EmptyIntervalAction { DurationInMilliseconds = ScatterShowDuration };
            show.Done += () =>
            {
                action.Line?.StopVideo();
                ScatterFinishedEvent?.Invoke();
            };
            _scatterShow = new ActionActivator(m_game.FramePulse, show);
            _scatterShow.Start();
        }

        public void Pause(bool pause)
        {
            _scatterSoundManager?.Pause(pause);
        }

        public void DisposeScatterSoundManager()
        {
            _scatterSoundManager?.StopAll();
            _scatterSoundManager?.Dispose();
            _scatterSoundManager = null;
        }

        public override void Dispose()
        {
            _scatterShow?.Stop();
            DisposeScatterSoundManager();
            base.Dispose();
        }
    }
}
