/*
 * Drives the lobby vault button by sending named events to the state machines of scene nodes
 * looked up in InitializeComponents: the main vault states, the ribbon, the timer, the tooltip
 * content and the tooltip visibility. SetVault2WidgetState picks one vault state from a set of
 * flags in a fixed priority order. The timer methods record the last timer event in
 * VaultTimerAppearanceState, so repeated ShowVaultTimer calls advance through a sequence instead
 * of replaying one animation. Each tooltip method writes its text, selects the content state, then
 * plays the intro. The maxed-out tooltip stores a payment page, and a click on the unlock button
 * sends that page in a Vault2BuyEvent through the event aggregator.
 */
using Evtero.Ext;
using Evtero.Utils;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using Slots.Common.Events.Vault2;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.Payments.Model;

namespace ZALVETIA.Common.UI.UserInterface.LobbyCustomization.TopPanel
{
    /// <summary>
    /// The UI Control used to drive Vault 2.0 Button on lobby top (/Vault)
    /// </summary>
    [SceneResource("LobbyCustomization/Top/vault.object")]
    public class Vault2ButtonUiControl : UiControl, IVault2TopPanelWidget
    {
        /// <summary>
        /// Event names for the node state machines. The Send methods below pass literal strings,
        /// while the timer logic compares VaultTimerAppearanceState against these constants, so a
        /// literal and its constant must stay equal. Idle keeps its capital letter to match the
        /// literal sent by VaultStates_Idle.
        /// </summary>
        public static class States
        {
            public const string DefaultStatic = "defaultStatic";
            public const string Maintenance = "maintenance";
            public const string Locked = "locked";
            public const string Idle = "Idle";
            public const string FlyingCoins = "flyingCoins";
            public const string Full = "full";
            public const string Hide = "hide";
            public const string Sale = "sale";
            public const string SuperSized = "superSized";
            public const string Kickstart = "kickstart";
            public const string HideTimer = "hideTimer";
            public const string IntroTimer = "introTimer";
            public const string StaticTimer = "staticTimer";
            public const string MoveUp = "moveUp";
            public const string MoveDown = "moveDown";
            public const string OutroTimer = "outroTimer";
            public const string Empty = "empty";
            public const string StatusCoins = "statusCoins";
            public const string UnlockFor = "unlockFor";
            public const string MaxedOut = "maxedOut";
            public const string UntilReset = "untilReset";
            public const string IntroTooltip = "introTooltip";
            public const string StaticTooltip = "staticTooltip";
            public const string OutroTooltip = "outroTooltip";
            public const string HideTooltip = "hideTooltip";
            public const string Up = "up";
        }

        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Null until ShowMaxedOutTooltip assigns it. SendVaultBuyEvent sends whatever value it
        /// holds at click time, so a click before any maxed-out tooltip sends null.
        /// </summary>
        private PaymentPageLppcModel _paymentPage;
        
        public ControlNode Vault2InitialTooltip { get; }
        public ControlNode Vault2PromotionTooltip { get; } 
        public ControlNode Vault2LockedTooltipPlaceholder { get; }
        protected ControlNode _vaultStates;
        protected ControlNode _vaultRibbonStates;
        protected ControlNode _vaultTimerStates;
        protected ControlNode _vaultTooltipContentStates;
        protected ButtonNode _vaultRibbonBtn;
        protected ButtonNode _vaultBtn;
        protected RenderStatesNode _timerHolder;
        protected ControlNode _vaultTooltipStates;
        protected MultilineBitmapTextNode _unlockLevel;
        protected MultilineBitmapTextNode _moreCoinsValue;
        protected MultilineBitmapTextNode _kickstartValue;
        protected BitmapTextNode _coinsAmount;
        protected ButtonNode _unlockForBtn;
        protected ContainerNode _vaultTooltipStatestimerHolder;
        protected BitmapTextNode _unlockForValue;
        public ButtonNode Vault2Button => _vaultBtn;
        public ButtonNode Vault2IndicatorButton => _vaultRibbonBtn;
        public RenderStatesNode Vault2TimerHolder => _timerHolder;
        public ContainerNode Vault2MaxedOutTimerHolder => _vaultTooltipStatestimerHolder;
        /// <summary>
        /// Read by ShowVaultTimer and ShowVaultTimerAnimation to decide whether the timer first
        /// plays moveUp instead of going straight to intro or moveDown.
        /// </summary>
        public bool VaultTimerShouldBeShownAsSmall { get; set; }
        /// <summary>
        /// Last timer event sent by this class. An empty string means no timer is shown, so
        /// HideVaultTimer does nothing until a show method has set a state.
        /// </summary>
        public string VaultTimerAppearanceState { get; set; } = string.Empty;

        /// <summary>
        /// Constructor is used to create from scene objects of /Lobby world
        /// so node it can be controlled buy Vault2ButtonController
        /// </summary>
        public Vault2ButtonUiControl(AbstractNode rootNode, IEventAggregator eventAggregator) : base(rootNode)
        {
            _eventAggregator = eventAggregator;
        }

        protected override void OnInitialize()
        {
            // _unlockForBtn must already be assigned by InitializeComponents when this runs;
            // subscribing through a null field throws.
            _unlockForBtn.Clicked += SendVaultBuyEvent;
        }

        private void SendVaultBuyEvent()
        {
            _eventAggregator.SendMessage(new Vault2BuyEvent(_paymentPage, Vault2BuySource.Vault_2_Button));
        }

        /// <summary>
        /// Checks run in priority order and the first match wins: maintenance, then locked when the
        /// feature is not opened, then defaultStatic when the resource is unavailable, then full
        /// when maxed out, then Idle for the initial state, then flyingCoins when the balance
        /// increased, and defaultStatic otherwise. For example, opened, resource available, not
        /// maxed, with both isInitialState and balanceIncreased true, gives Idle, because the
        /// initial check comes first.
        /// </summary>
        public void SetVault2WidgetState(bool isMaintenance, bool isMaxedOut, bool isResourceAvailable, bool isFeatureOpened, bool balanceIncreased = false, bool isInitialState = false)
        {
            if (isMaintenance)
            {
                VaultStates_Maintenance();
                return;
            }
           
            if (!isFeatureOpened)
            {
                VaultStates_Locked();
                return;
            }

            if (!isResourceAvailable)
            {
                VaultStates_DefaultStatic();
                return;
            }


            if (isMaxedOut)
            {
                VaultStates_Full();
                return;
            }
            
            if (isInitialState)
            {
                VaultStates_Idle();
                return;
            }

            if (balanceIncreased)
            {
                VaultStates_FlyingCoins();
                return;
            }
            
            VaultStates_DefaultStatic();

        }
         
        
        /// <summary>
        /// Each call advances one step and records it. With the small flag set, starting from
        /// empty, three calls send moveUp, then introTimer, then staticTimer. Without the flag, two
        /// calls send introTimer and then staticTimer. Once staticTimer is reached, further calls
        /// return early until HideVaultTimer clears the state.
        /// </summary>
        public void ShowVaultTimer()
        {
            if (VaultTimerAppearanceState == States.StaticTimer)
            {
                return;
            }

            // Excluding moveUp keeps the move from replaying on the next call. Excluding
            // introTimer keeps an intro that has already played from being followed by a move.
            if (VaultTimerShouldBeShownAsSmall && VaultTimerAppearanceState != States.MoveUp
                && VaultTimerAppearanceState != States.IntroTimer)
            {
                VaultTimerStates_MoveUp();
                VaultTimerAppearanceState = States.MoveUp;
                return;
            }

            if (VaultTimerAppearanceState != States.IntroTimer)
            {
                VaultTimerStates_IntroTimer();
                VaultTimerAppearanceState = States.IntroTimer;
                return;
            }

            // Reached only after the intro has played, so this finishes the sequence on the static
            // timer.
            if (VaultTimerAppearanceState != States.StaticTimer)
            {
                VaultTimerStates_StaticTimer();
                VaultTimerAppearanceState = States.StaticTimer;
            }
        }

        /// <summary>
        /// Clearing the state before sending the outro means the next ShowVaultTimer starts the
        /// sequence again from the beginning.
        /// </summary>
        public void HideVaultTimer()
        {
            if (VaultTimerAppearanceState == string.Empty)
            {
                return;
            }

            VaultTimerAppearanceState = string.Empty;
            VaultTimerStates_OutroTimer();
        }

        /// <summary>
        /// Unlike ShowVaultTimer, this always sends a move event and records it. After moveUp, the
        /// next ShowVaultTimer goes to intro. After moveDown, the next call goes to moveUp if the
        /// small flag is now set, or to intro otherwise.
        /// </summary>
        public void ShowVaultTimerAnimation()
        {
            if (VaultTimerShouldBeShownAsSmall)
            {
                VaultTimerStates_MoveUp();
                VaultTimerAppearanceState = States.MoveUp;
                return;
            }
            
            VaultTimerStates_MoveDown();
            VaultTimerAppearanceState = States.MoveDown;
        }

        public void SetVaultTimerDays(int days)
        {
        }

        public void SetVaultTimerTime(int hours, int minutes)
        {
        }

        /// <summary>
        /// Each tooltip method follows the same order: fill the text node, switch the content
        /// state, then play the intro on the tooltip visibility state machine.
        /// </summary>
        public void ShowLockedTooltip(int unlockLevel)
        {
            _unlockLevel.ChangeText(unlockLevel.ToString());
            VaultTooltipContentStates_Locked();
            VaultTooltipStates_IntroTooltip();
        }

         public void ShowStatusCoinsTooltip(long coins)
        {
            _coinsAmount.ChangeText(coins.ToCommaSeparatedString());
            VaultTooltipContentStates_StatusCoins();
            VaultTooltipStates_IntroTooltip();
        }
         
         public void ShowSuperSizedTooltip(double percentValue)
         {
            // double.ToString uses the current culture with no format, so 12.5 may show as "12.5"
            // or "12,5" depending on that culture.
            _moreCoinsValue.ChangeText(percentValue.ToString());
            VaultTooltipContentStates_SuperSized();
            VaultTooltipStates_IntroTooltip();
         }

         public void ShowSaleTooltip()
         {
             VaultTooltipContentStates_Sale();
             VaultTooltipStates_IntroTooltip();
         }
         
         public void ShowKickstartTooltip(double multiplier)
         {
            _kickstartValue.ChangeText(multiplier.ToString());
            VaultTooltipContentStates_Kickstart();
            VaultTooltipStates_IntroTooltip();
         }
         
         /// <summary>
         /// The reset flag chooses between the untilReset and maxedOut content. The payment page is
         /// stored for the unlock button's click, and the cost text is written after the intro
         /// event has been sent.
         /// </summary>
         public void ShowMaxedOutTooltip(Vault2ShowMaxedOutTooltipEvent message)
         {
             if (message.IsResetTimerEnabled)
             {
                 VaultTooltipContentStates_UntilReset();
             }
             else
             {
                 VaultTooltipContentStates_MaxedOut();
             }
             
             _paymentPage = message.PaymentPage;
             VaultTooltipStates_IntroTooltip();
             _unlockForValue.ChangeText(message.Cost.ToCommaSeparatedStringWithFractional());
         }

         /// <summary>
         /// Plays only the outro. The content state stays as it was, and the next tooltip method
         /// overrides it.
         /// </summary>
         public void HideTooltip()
         {
             VaultTooltipStates_OutroTooltip();
         }
         
        /// <summary>
        /// This method and the similar ones that follow each send one fixed event name to the
        /// StateMachine of a single node found in InitializeComponents.
        /// </summary>
        public void VaultStates_DefaultStatic()
        {
            _vaultStates.StateMachine.SendEvent("defaultStatic");
        }

        public void VaultStates_Maintenance()
        {
            _vaultStates.StateMachine.SendEvent("maintenance");
        }

        public void VaultStates_Locked()
        {
            _vaultStates.StateMachine.SendEvent("locked");
        }

        public void VaultStates_Idle()
        {
            _vaultStates.StateMachine.SendEvent("Idle");
        }

        public void VaultStates_FlyingCoins()
        {
            _vaultStates.StateMachine.SendEvent("flyingCoins");
        }

        public void VaultStates_Full()
        {
            _vaultStates.StateMachine.SendEvent("full");
        }

        public void VaultRibbonStates_Hide()
        {
            _vaultRibbonStates.StateMachine.SendEvent("hide");
        }

        public void VaultRibbonStates_Sale()
        {
            _vaultRibbonStates.StateMachine.SendEvent("sale");
        }

        public void VaultRibbonStates_SuperSized()
        {
            _vaultRibbonStates.StateMachine.SendEvent("superSized");
        }

        public void VaultRibbonStates_Kickstart()
        {
            _vaultRibbonStates.StateMachine.SendEvent("kickstart");
        }

        public void VaultTimerStates_HideTimer()
        {
            _vaultTimerStates.StateMachine.SendEvent("hideTimer");
        }

        public void VaultTimerStates_IntroTimer()
        {
            _vaultTimerStates.StateMachine.SendEvent("introTimer");
        }

        public void VaultTimerStates_StaticTimer()
        {
            _vaultTimerStates.StateMachine.SendEvent("staticTimer");
        }

        public void VaultTimerStates_MoveUp()
        {
            _vaultTimerStates.StateMachine.SendEvent("moveUp");
        }

        public void VaultTimerStates_MoveDown()
        {
            _vaultTimerStates.StateMachine.SendEvent("moveDown");
        }

        public void VaultTimerStates_OutroTimer()
        {
            _vaultTimerStates.StateMachine.SendEvent("outroTimer");
        }

        public void VaultTooltipContentStates_Empty()
        {
            _vaultTooltipContentStates.StateMachine.SendEvent("empty");
        }

        public void VaultTooltipContentStates_Locked()
        {
            _vaultTooltipContentStates.StateMachine.SendEvent("locked");
        }

        public void VaultTooltipContentStates_Sale()
        {
            _vaultTooltipContentStates.StateMachine.SendEvent("sale");
        }

        public void VaultTooltipContentStates_SuperSized()
        {
            _vaultTooltipContentStates.StateMachine.SendEvent("superSized");
        }

        public void VaultTooltipContentStates_Kickstart()
        {
            _vaultTooltipContentStates.StateMachine.SendEvent("kickstart");
        }
        
        public void VaultTooltipContentStates_StatusCoins()
        {
            _vaultTooltipContentStates.StateMachine.SendEvent("statusCoins");
        }
        
        public void VaultTooltipContentStates_UnlockFor()
        {
            _vaultTooltipContentStates.StateMachine.SendEvent("unlockFor");
        }
        
        public void VaultTooltipContentStates_MaxedOut()
        {
            _vaultTooltipContentStates.StateMachine.SendEvent("maxedOut");
        }
        
        public void VaultTooltipContentStates_UntilReset()
        {
            _vaultTooltipContentStates.StateMachine.SendEvent("untilReset");
        }

        public void VaultTooltipStates_IntroTooltip()
        {
            _vaultTooltipStates.StateMachine.SendEvent("introTooltip");
        }

        public void VaultTooltipStates_StaticTooltip()
        {
            _vaultTooltipStates.StateMachine.SendEvent("staticTooltip");
        }

        public void VaultTooltipStates_OutroTooltip()
        {
            _vaultTooltipStates.StateMachine.SendEvent("outroTooltip");
        }

        public void VaultTooltipStates_HideTooltip()
        {
            _vaultTooltipStates.StateMachine.SendEvent("hideTooltip");
        }

        /// <summary>
        /// The three Up methods send "up" to a button node's own state machine rather than to a
        /// states container.
        /// </summary>
        public void UnlockForBtn_Up()
        {
            _unlockForBtn.StateMachine.SendEvent("up");
        }

        public void VaultRibbonBtn_Up()
        {
            _vaultRibbonBtn.StateMachine.SendEvent("up");
        }

        public void VaultBtn_Up()
        {
            _vaultBtn.StateMachine.SendEvent("up");
        }

        /// <summary>
        /// Lookups run in dependency order, because later searches start from nodes found earlier:
        /// top-level nodes come from _sceneObject, the timer holder from the timer states, the
        /// tooltip states from the tooltip content, the tooltip texts and the unlock button from
        /// the tooltip states, and the unlock value from the unlock button.
        /// </summary>
        protected override void InitializeComponents()
        {
            _vaultStates = _sceneObject.FindById<ControlNode>("vaultStates");
            _vaultRibbonStates = _sceneObject.FindById<ControlNode>("vaultRibbonStates");
            _vaultTimerStates = _sceneObject.FindById<ControlNode>("vaultTimerStates");
            _vaultTooltipContentStates = _sceneObject.FindById<ControlNode>("vaultTooltipContentStates");
            _vaultRibbonBtn = _sceneObject.FindById<ButtonNode>("vaultRibbonBtn");
            _vaultBtn = _sceneObject.FindById<ButtonNode>("vaultBtn");
            _timerHolder = _vaultTimerStates.FindById<RenderStatesNode>("timerHolder");
            _vaultTooltipStates = _vaultTooltipContentStates.FindById<ControlNode>("vaultTooltipStates");
            _unlockLevel = _vaultTooltipStates.FindById<MultilineBitmapTextNode>("unlockLevel");
            _moreCoinsValue = _vaultTooltipStates.FindById<MultilineBitmapTextNode>("moreCoinsValue");
            _kickstartValue = _vaultTooltipStates.FindById<MultilineBitmapTextNode>("kickstartValue");
            _coinsAmount = _vaultTooltipStates.FindById<BitmapTextNode>("coinsAmount");
            _unlockForBtn = _vaultTooltipStates.FindById<ButtonNode>("unlockForBtn");
            // Both this node and _timerHolder have the id "timerHolder". The node returned depends
            // on which parent is searched, here _vaultTooltipStates rather than _vaultTimerStates.
            _vaultTooltipStatestimerHolder =
                _vaultTooltipStates.FindById<ContainerNode>("timerHolder");
            _unlockForValue = _unlockForBtn.FindById<BitmapTextNode>("unlockForValue");

            base.InitializeComponents();
        }
    }
}
