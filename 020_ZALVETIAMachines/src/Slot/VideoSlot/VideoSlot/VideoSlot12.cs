/*
 * Runs machine 12 on the shared video slot plugin, using its own Slot12 and Footer12 and adding a
 * free-spins intro and outro handshake. When free spins start, base free spins are held back until
 * Slot12 raises its intro-finished event. That handler detaches itself, releases the spin and
 * resets the footer. When free spins finish, the outro handler is attached first, and the base
 * popup-closed logic waits for that outro. Each entry into the Spin state also steps two counters
 * that pick which spin background and spin start sounds play.
 */
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.VideoSlot;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Resource;
using Evtero.Scene.V2;
using Slots;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.DeviceInfo;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using Slots.Common.SlotUi.Footer.Landscape;

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
    /// <summary>
    /// Custom implementation of video slot 12.
    /// </summary>
    public class VideoSlot12 : VideoSlotPlugin
    {
        #region Constants
        /// <summary>
        /// Counter bound for the spin background names: the counter runs 1, 2, 3, 4 and then wraps
        /// to 1.
        /// </summary>
        private const int MAX_SPIN_LOOPED_SOUNDS = 4;
        /// <summary>
        /// Counter bound for the spin start names: the counter runs 1 to 5 and then wraps to 1.
        /// </summary>
        private const int MAX_LOOPED_SOUNDS = 5;
        #endregion

        #region Fields
        /// <summary>
        /// Set when free spins start and cleared by the intro handler; while it is true, OnFreeSpin
        /// drops the base free spin.
        /// </summary>
        private bool m_awaitingForFreeSpinsIntro;

        /// <summary>
        /// Both counters start at 0, so the first Spin entry plays "spin_bg_1" and "spin_start_1".
        /// </summary>
        private int m_spinLoopedSoundCounter;
        private int m_spinSoundCounter;


        #endregion

        #region [  .ctor  ]

        public VideoSlot12(
            SlotsGame game,
            IGameService gameService,
            UserSettings userSettings,
            GameSession gameSession,
            IDispatcher dispatcher,
            IUiControlFactory uiFactory)
            : base(
              game,
              12,
              gameService,
              userSettings,
              gameSession,
              dispatcher,
              uiFactory)
        { }
        #endregion

        /// <summary>
        /// Adds 6 to the Y position of the slot scene and keeps X; a slot without a scene is left
        /// alone.
        /// </summary>
        protected override void FixSlotPositionForIpad(Machines.VideoSlot.VideoSlot.Slot slot)
        {
            if (slot.Scene != null)
                slot.Scene.TransformModel.Position = new Vector2D(slot.Scene.TransformModel.Position.X, slot.Scene.TransformModel.Position.Y + 6.0f);
        }
        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);

            // The iPad draw-order change runs after base.Create, so it applies to the contest
            // object as the base left it.
            if (Utils.IsIPad)
            {
                ContestSceneObject.DrawOrder = 100;
            }
        }

        protected override Machines.VideoSlot.VideoSlot.Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            return new Slot12(game, commonContentManager, _dispatcher);
        }
        protected override Machines.VideoSlot.VideoSlot.Footer CreateFooter(SlotsGame game)
        {
            // Prepare footer.
            var landscapeFooterUiControl = _uiFactory.CreateAndInitialize<FooterUiControl>();
            // The cast needs CreateSlot to have made a Slot12 in m_slot before the footer is
            // built; the footer is handed the slot's free-spins scene.
            var footer = new Footer12(landscapeFooterUiControl, ((Slot12)m_slot).FreeSpinsScene);

            // Initialize footer instance.
            footer.Initialize(game);

            return footer;
        }

        public override void Pause(bool pause)
        {
            base.Pause(pause);

            // Skips the slot-level pause when no slot has been created yet.
            if (m_slot != null)
            {
                ((Slot12)m_slot).Pause(pause);
            }
        }

        protected override void OnFreeSpinsStarted()
        {
            Slot12 slot = (Slot12)m_slot;

            base.OnFreeSpinsStarted();

            // The slot switches to free-spins mode before the intro flag is set and before the
            // intro handler is attached.
            slot.SetFreeSpinsMode(true, m_scene, m_soundManager);

            m_awaitingForFreeSpinsIntro = true;

            // The handler removes itself when it runs, so each free-spins start leaves at most one
            // subscription in place.
            slot.FreeSpinsIntroFininshed += FreeSpinsIntroFininshed;
        }
        protected override void OnFreeSpinsFinished()
        {
            var footer = (Footer12)m_footer;
            // Order: the footer leaves free-spins display, the outro handler is attached, the base
            // finishes, and only then does the slot leave free-spins mode.
            footer.OnFreeSpinsFinished();
            // subscribe for free spins outro finish
            ((Slot12)m_slot).FreeSpinsOutroFininshed += FreeSpinsOutroFininshed;

            base.OnFreeSpinsFinished();

            ((Slot12)m_slot).SetFreeSpinsMode(false, m_scene, m_soundManager);
        }
        protected override void OnFreeSpin()
        {
            // While the intro is still playing, base free-spin requests are ignored;
            // FreeSpinsIntroFininshed issues the spin itself once the intro ends.
            if (!m_awaitingForFreeSpinsIntro)
                base.OnFreeSpin();
        }
        protected override void OnBeforeLinesAnimation(IBeforeLinesAnimationAction action)
        {
            // During free spins the slot plays its own icon animations for the visible reels and
            // receives action.Finish to end the action, so the base before-lines handling does not
            // run.
            if (AreFreeSpinsRunning())
            {
                ((Slot12)m_slot).PlayFreeSpinIconsAnimations(m_spinResult.viewReels, action.Finish, m_soundManager);
                return;
            }

            base.OnBeforeLinesAnimation(action);
        }
        protected override void OnStartBonusGame(IBonusAction action)
        {
            // Bonus backgrounds are hidden only when the slot reports that free spins are running,
            // and the base bonus start follows in both cases.
            if (((Slot12)m_slot).GetFreespinsRunning())
            {

                ((Slot12)m_slot).HideBonusBackgrounds();
            }
            base.OnStartBonusGame(action);
        }

        /// <summary>
        /// Detaching first keeps the handler one-shot per intro.
        /// </summary>
        private void FreeSpinsIntroFininshed()
        {
            ((Slot12)m_slot).FreeSpinsIntroFininshed -= FreeSpinsIntroFininshed;

            m_awaitingForFreeSpinsIntro = false;
            base.OnFreeSpin();

            var footer = (Footer12)m_footer;
            footer.OnFreeSpinsStarted();
            // The footer win is reset to 0 and the balance is taken from the session before bets
            // and lines are refreshed.
            footer.SetWin(0);
            m_footer.SetBalance(_gameSession.CurrentCoins);
            UpdateBetsAndLines();
        }
        private void FreeSpinsOutroFininshed()
        {
            ((Slot12)m_slot).FreeSpinsOutroFininshed -= FreeSpinsOutroFininshed;

            // Runs the base popup-closed logic that the override below withholds, so it runs only
            // after the outro ends.
            base.OnFreeSpinsPopupClosed();
        }
        protected override void OnFreeSpinsPopupClosed()
        {
            // After disposal nothing happens; otherwise only the slot is told, and the base
            // handling is left to FreeSpinsOutroFininshed.
            if (IsDisposed)
                return;

            ((Slot12)m_slot).OnFreeSpinsPopupClosed();
        }

        protected override int FindIndexOfIcon(WinLineResult line, int winIconInTheRow)
        {
            var reals = m_spinResult.viewReels;

            // A line position p maps to reel p % ReelsCount and row p / ReelsCount; with a
            // ReelsCount of 5, position 7 gives reel 2, row 1.
            foreach (var slotIconIndex in line.icons)
            {
                int slotReelIndex = slotIconIndex % Machines.VideoSlot.VideoSlot.Slot.ReelsCount;
                int slotIconIndexInReel = slotIconIndex / Machines.VideoSlot.VideoSlot.Slot.ReelsCount;

                // viewReels is indexed by row first and then by reel.
                winIconInTheRow = reals[slotIconIndexInReel][slotReelIndex];

                var displayedIcons = m_slot.ReelsSceneObjects[slotReelIndex].DisplayedIcons;
                // If the reel currently shows symbol 2 or 3, the last such symbol replaces the
                // reel value.
                foreach (var icon in displayedIcons)
                {
                    if (icon == 2 || icon == 3)
                        winIconInTheRow = icon;
                }

                #region Cross Platform Addition

                // The search moves to the next position only while the result is 2 or 3. If
                // line.icons is empty, the incoming argument is returned unchanged.
                if (winIconInTheRow != 2 && winIconInTheRow != 3)
                    break;

                #endregion Cross Platform Addition
            }

            return winIconInTheRow;
        }
        protected override void OnEnterState(VideoSlotPluginState videoSlotPluginState)
        {
            // Base state handling runs before the slot-specific sounds.
            base.OnEnterState(videoSlotPluginState);

            // Play sounds, specific for this slot.
            switch (videoSlotPluginState)
            {
                case VideoSlotPluginState.Spin:
                    // The counters advance only when a sound manager exists, so the sound order
                    // resumes where it left off.
                    if (m_soundManager != null)
                    {
                        ++m_spinLoopedSoundCounter;
                        if (m_spinLoopedSoundCounter > MAX_SPIN_LOOPED_SOUNDS)
                            m_spinLoopedSoundCounter = 1;

                        ++m_spinSoundCounter;
                        if (m_spinSoundCounter > MAX_LOOPED_SOUNDS)
                            m_spinSoundCounter = 1;

                        // The background name is passed true and the start name false, matching
                        // the split between the looped and one-shot counters.
                        m_soundManager.PlayStreamedSound("spin_bg_" + m_spinLoopedSoundCounter, true);
                        m_soundManager.PlayStreamedSound("spin_start_" + m_spinSoundCounter, false);
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
