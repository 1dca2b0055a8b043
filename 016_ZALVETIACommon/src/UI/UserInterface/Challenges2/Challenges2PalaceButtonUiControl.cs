/*
 * Wraps the palace build button scene. InitializeComponents resolves btnState, then btnBuild and
 * quantityItem under it, and amountTxt under quantityItem. ShowBuildItemsIndicator and
 * HideBuildItemsIndicator switch the quantity badge and button look together. The remaining
 * methods each send a single event to one of the three state machines.
 */
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.Challenges2 {
    [Slots.Common.Scene.Resources.SceneResource("DailyQuests/PalaceButton/palaceBtn.object")]
    public class Challenges2PalaceButtonUiControl : UiControl {
        protected ControlNode _btnState;
        protected ButtonNode _btnBuild;
        protected ControlNode _quantityItem;
        protected BitmapTextNode _amountTxt;
        
        /// <summary>
        /// Each lookup searches under a node found earlier, so the order must stay; base
        /// initialization runs last.
        /// </summary>
        protected override void InitializeComponents() {
            this._btnState = _sceneObject.FindById<ControlNode>("btnState");
            this._btnBuild = _btnState.FindById<ButtonNode>("btnBuild");
            this._quantityItem = _btnState.FindById<ControlNode>("quantityItem");
            this._amountTxt = _quantityItem.FindById<BitmapTextNode>("amountTxt");
            base.InitializeComponents();
        }
        
        public Challenges2PalaceButtonUiControl(AbstractNode rootNode) : base(rootNode) {
            
        }
        
        /// <summary>
        /// Writes the amount first, then shows the quantity badge and the up_build look; an amount
        /// of 0 still shows the badge with "0", formatted by int.ToString in the current culture.
        /// </summary>
        public void ShowBuildItemsIndicator(int amount) {
            this._amountTxt.TextRenderer.Text = amount.ToString();
            this.QuantityItem_Quantity();
            this.BtnBuild_UpBuild();
        }

        /// <summary>
        /// Returns to empty and up but leaves the last amount text in place.
        /// </summary>
        public void HideBuildItemsIndicator() {
            this.QuantityItem_Empty();
            this.BtnBuild_Up();
        }

        /// <summary>
        /// Exposes the build button; this class attaches no click handler of its own.
        /// </summary>
        public ButtonNode BuildButton {
            get { 
                return _btnBuild;
            }
        }
        
        #region Mecanim method: btnState
        public void BtnState_Hide() { 
            _btnState.StateMachine.SendEvent("hide");
        }
        
        public void BtnState_Show() { 
            _btnState.StateMachine.SendEvent("show");
        }
        #endregion
        
        #region Mecanim method: btnBuild
        public void BtnBuild_Up() { 
            _btnBuild.StateMachine.SendEvent("up");
        }
        
        /// <summary>
        /// The dis and dis_build looks are not used by the show and hide indicator methods.
        /// </summary>
        public void BtnBuild_Dis() { 
            _btnBuild.StateMachine.SendEvent("dis");
        }
        
        public void BtnBuild_UpBuild() { 
            _btnBuild.StateMachine.SendEvent("up_build");
        }
        
        public void BtnBuild_DisBuild() { 
            _btnBuild.StateMachine.SendEvent("dis_build");
        }
        #endregion
        
        #region Mecanim method: quantityItem
        public void QuantityItem_Empty() { 
            _quantityItem.StateMachine.SendEvent("empty");
        }
        
        public void QuantityItem_Quantity() { 
            _quantityItem.StateMachine.SendEvent("quantity");
        }
        #endregion
        
        /// <summary>
        /// Event names that the methods above send as literals; keep both in step.
        /// </summary>
        public static class States {
            public const string Hide = "hide";
            public const string Show = "show";
            public const string Up = "up";
            public const string Dis = "dis";
            public const string UpBuild = "up_build";
            public const string DisBuild = "dis_build";
            public const string Empty = "empty";
            public const string Quantity = "quantity";
        }
    }
}
