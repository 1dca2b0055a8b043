/*
 * Collectibles album popup, built from a scene resource, that finds its child nodes by id, hosts a
 * top panel supplied by the caller, and drives its album sound and close button by sending named
 * events to their state machines. InitializeComponents fills the node fields, so Initialize must
 * run after it. PlayMusic and StopMusic forward to the album sound events. Clicking the close
 * button only raises OnClose.
 */
using Evtero;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using ZALVETIA.Common.UserInterface.Popups;
using Slots.Common.Scene.Resources;
using System;

namespace ZALVETIA.Common.UserInterface.Collectibles
{
    [SceneResource("Collectibles/Album/sceneMain@.object", SceneAspect.Ratio21_9)]
    public class CollectiblesScreen : PopupV3<Unit>, IBackgroundSound
    {
        public ControlNode CollectiblesPageHolder { get { return _collectiblesPageHolder; } }

        #region States

        #region sound

        public void PlayMusic()
        {
            AlbumSound_SoundPlay();
        }

        public void StopMusic()
        {
            AlbumSound_SoundStop();
        }

        #endregion

        /// <summary>
        /// These strings are sent as-is to the child nodes' state machines.
        /// </summary>
        public static class States
        {
            public const string SoundPlay = "sound_play";
            public const string SoundStop = "sound_stop";
            public const string Up = "up";
        }

        public void AlbumSound_SoundPlay()
        {
            _albumSound.StateMachine.SendEvent(States.SoundPlay);
        }

        public void AlbumSound_SoundStop()
        {
            _albumSound.StateMachine.SendEvent(States.SoundStop);
        }

        public void CloseBtn_Up()
        {
            _closeBtn.StateMachine.SendEvent(States.Up);
        }

        #endregion States
        protected ControlNode _collectiblesPageHolder;
        protected ControlNode _topPanelHolder;
        protected ControlNode _albumSound;
        protected ButtonNode _closeBtn;

        public event Action OnClose;

        public CollectiblesScreen(ContainerNode node) : base(node)
        {
        }

        public void Initialize(ControlNode topPanel)
        {
            // Each call adds another handler and adds the panel again, so calling Initialize twice
            // makes one click raise OnClose twice.
            _closeBtn.Clicked += () => { OnClose?.Invoke(); };
            _topPanelHolder.AddChild(topPanel);
        }

        public override bool OnNavigateBack()
        {
            // Returns true for every back navigation and does not raise OnClose.
            return true;
        }

        /// <summary>
        /// Empty override: the result is ignored and nothing is closed here.
        /// </summary>
        public override void Close(Unit result)
        {
        }

        protected override void InitializeComponents()
        {
            // These lookups run before base.InitializeComponents, so the fields are already set
            // when the base step runs.
            _collectiblesPageHolder = _sceneObject.FindById<ControlNode>("collectiblesPageHolder");
            _topPanelHolder = _sceneObject.FindById<ControlNode>("topPanelHolder");
            _albumSound = _sceneObject.FindById<ControlNode>("albumSound");
            _closeBtn = _sceneObject.FindById<ButtonNode>("CloseBtn");
            base.InitializeComponents();
        }

    }
}
