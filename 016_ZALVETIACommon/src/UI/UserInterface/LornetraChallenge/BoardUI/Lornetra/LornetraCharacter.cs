using System;
using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.LornetraChallenge.BoardUI.Lornetra
{
    /// <summary>
    /// The board's Lornetra, whose health the player's missions take down: a hit plays on each
    /// drop (the board drains its health bar from the hit), she flies out at none left and stands
    /// idle while she has some. Scene path and node names in the forms beside it (invented).
    /// </summary>
    [DynamicSceneResource("{LornetraBoardGame}/Lornetra/sceneLornetra.object")]
    public class LornetraCharacter : UiControl
    {
        private ControlNode _character;

        public LornetraCharacter(AbstractNode rootNode) : base(rootNode)
        {
        }

        /// <summary>
        /// Called as the hit lands; the board sets it before each hit.
        /// </summary>
        public Action OnLornetraHitted { get; set; }

        /// <summary>
        /// Plays the hit and tells it; she stands idle again while health is left (with none, the
        /// board flies her out).
        /// </summary>
        public async Task UpdateHealthAsync(int remaining, int initial)
        {
            await _character.PostStateMachineEventAsync(States.Hit);
            OnLornetraHitted?.Invoke();
            if (remaining > 0)
            {
                UpdateHealth(remaining, initial);
            }
        }

        /// <summary>
        /// She flies out, then is gone.
        /// </summary>
        public async Task FlyOutAnimAsync()
        {
            await _character.PostStateMachineEventAsync(States.FlyOut);
            _character.StateMachine.SendEvent(States.Out);
        }

        /// <summary>
        /// She stands idle while health is left; with none she is gone.
        /// </summary>
        public void UpdateHealth(int remaining, int initial)
        {
            _character.StateMachine.SendEvent(remaining > 0 ? States.Idle : States.Out);
        }

        protected override void InitializeComponents()
        {
            _character = _sceneObject.FindById<ControlNode>("character");
            base.InitializeComponents();
        }

        public static class States
        {
            public const string Idle = "idle";
            public const string Hit = "hit";
            public const string FlyOut = "flyOut";
            public const string Out = "out";
        }
    }
}
