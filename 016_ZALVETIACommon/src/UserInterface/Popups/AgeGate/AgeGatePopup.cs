/*
 * Shows an age-gate popup in which the player picks an age from a scrolling reel whose first entry
 * is the "AGE" placeholder, followed by "1" to "99". The confirm button is enabled only while a
 * number is selected. Clicking it unsubscribes itself and reports the selected string through
 * ConfirmPressed until AgeSelectionPage subscribes it again. The Content state machine switches
 * between the initial, try-again and cooldown pages, and the cooldown page also refreshes a
 * countdown text. Initialize(factory) depends on the reel that OnInitialize creates, so it must be
 * called after OnInitialize.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Common.Scene.SceneObjects;
using JetBrains.Annotations;
using Evtero;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using Slots.Common.Infra;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UserInterface.Popups.AgeGate
{
    [SceneResource("Popups/AgeGate/scene.object", SceneAspect.None)]
    public class AgeGatePopup : PopupV3<Unit>
    {
        /// <summary>
        /// Supplies the reel's entries, with the placeholder as the initial value.
        /// </summary>
        private AgeGatePopupItemsContent _itemsContent;
        private ReelScrollNode _reelScroll;
        
        /// <summary>
        /// Receives the selected reel entry as a string, either a number such as "25" or the
        /// placeholder.
        /// </summary>
        public Action<string> ConfirmPressed;
        
        #region SceneObjects
        [SceneObjectAutoInit, CanBeNull]
        protected ControlNode _content;
        
        [SceneObjectAutoInit, CanBeNull]
        protected ButtonNode _confirmButton;
        
        [SceneObjectAutoInit, CanBeNull]
        protected ContainerNode _agePlaceholder;
        
        [SceneObjectAutoInit, CanBeNull]
        protected ButtonNode _tryAgainButton;
        
        [SceneObjectAutoInit, CanBeNull]
        protected BitmapTextNode _timer;
        #endregion
        
        public AgeGatePopup(ContainerNode node) : base(node)
        {
        }

        public override bool OnNavigateBack()
        {
            return false;
        }

        /// <summary>
        /// Creates the reel inside the age placeholder and wires the scroll and button handlers
        /// once. The confirm handler is later removed and re-added by the page methods.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            
            _itemsContent = new AgeGatePopupItemsContent(AgeGatePopupItemsContent.AgeItem);
            _reelScroll = new ReelScrollNode(Game,_itemsContent);
            _agePlaceholder.AddChild(_reelScroll);
            _reelScroll.Scroll += ReelScrollOnScroll;

            _tryAgainButton.Clicked += TryAgainButtonOnClicked;
            _confirmButton.Clicked += ConfirmButtonOnClicked;
        }
        
        /// <summary>
        /// Lays out the reel with item nodes made by the factory, sized to the placeholder's
        /// bounds.
        /// </summary>
        public Task Initialize(Func<Task<TextScrollNode>> ageItemFactory)
        {
            return 
                _reelScroll.InitializeReelScroll(ageItemFactory, _agePlaceholder.BoundingRect.Size());
        }

        /// <summary>
        /// Returns to the selection page, which also re-subscribes the confirm handler.
        /// </summary>
        private void TryAgainButtonOnClicked()
        {
            AgeSelectionPage();
        }

        public void ClosePopup()
        {
            Close();
        }
        
        /// <summary>
        /// Unsubscribes before invoking, so further clicks do not raise ConfirmPressed again until
        /// AgeSelectionPage runs.
        /// </summary>
        private void ConfirmButtonOnClicked()
        {
            _confirmButton.Clicked -= ConfirmButtonOnClicked;
            ConfirmPressed?.Invoke(_reelScroll.SelectedName);
        }
        
        /// <summary>
        /// The offset is ignored. On every scroll the selection is checked again: any numeric entry
        /// puts the confirm button in the "up" state, and the placeholder puts it in "dis".
        /// </summary>
        private void ReelScrollOnScroll(Vector2D offset)
        {
            if (_reelScroll.SelectedName!= AgeGatePopupItemsContent.AgeItem)
            {
                ConfirmButton_Up();
            }
            else
            {
                ConfirmButton_Dis();
            }
        }
        
        /// <summary>
        /// Scrolls the reel to 0 and disables confirm, which matches the placeholder selection. The
        /// handler is added without first being removed, so this relies on a confirm click having
        /// unsubscribed it. Otherwise each click would raise ConfirmPressed once per subscription.
        /// </summary>
        public void AgeSelectionPage()
        {
            _reelScroll.ScrollTo(0);
            ConfirmButton_Dis();
           
            _confirmButton.Clicked += ConfirmButtonOnClicked;
            
            Content_Initial();
        }

        public void TryAgainPage()
        {
            Content_TryAgain();
        }

        /// <summary>
        /// The cooldown event is sent only when entering that page. The timer text is rewritten on
        /// every call, so this can be called repeatedly as the time span shrinks.
        /// </summary>
        public void CooldownPage(TimeSpan timeSpan)
        {
            if (_content.GetActiveStateId() != States.Cooldown)
            {
                Content_Cooldown();
            }
            _timer.TextRenderer.Text = timeSpan.ToTimeString();
        }
        
        #region Controls
        public void Content_Initial()
        {
            _content.StateMachine.SendEvent(States.Initial);
        }
        
        public void Content_TryAgain()
        {
            _content.StateMachine.SendEvent(States.TryAgain);
        }
        
        public void Content_Cooldown()
        {
            _content.StateMachine.SendEvent(States.Cooldown);
        }
        
        public void ConfirmButton_Dis()
        {
            _confirmButton.StateMachine.SendEvent(States.Dis);
        }
        
        public void ConfirmButton_Up()
        {
            _confirmButton.StateMachine.SendEvent(States.Up);
        }
        
        public void TryAgainButton_Up()
        {
            _tryAgainButton.StateMachine.SendEvent(States.Up);
        }
        
        #endregion
        
        #region States Classes
        /// <summary>
        /// These strings must match the state and event ids in the AgeGate scene.
        /// </summary>
        public static class States
        {
            public const string Initial = "initial";
            public const string TryAgain = "try_again";
            public const string Cooldown = "cooldown";
            public const string Dis = "dis";
            public const string Up = "up";
        }
        
        #endregion
        /// <summary>
        /// Every node here sits under Content, so Content must be found first.
        /// </summary>
        protected override void InitializeComponents()
        {
            _content = _sceneObject.FindById<ControlNode>("Content");
            _confirmButton = _content.FindById<ButtonNode>("ConfirmButton");
            _agePlaceholder = _content.FindById<ContainerNode>("AgePlaceholder");
            _tryAgainButton = _content.FindById<ButtonNode>("TryAgainButton");
            _timer = _content.FindById<BitmapTextNode>("timer");
            
            base.InitializeComponents();
        }
    }
    
    public class AgeGatePopupItemsContent : AbstractScrollItemsContent
    {
        /// <summary>
        /// Holds 100 entries: index 0 is the placeholder, followed by the strings "1" through "99".
        /// </summary>
        private static readonly string[] items =
        {
            AgeItem,
            (1).ToString(),
            (2).ToString(),
            (3).ToString(),
            (4).ToString(),
            (5).ToString(),
            (6).ToString(),
            (7).ToString(),
            (8).ToString(),
            (9).ToString(),
            (10).ToString(),
            (11).ToString(),
            (12).ToString(),
            (13).ToString(),
            (14).ToString(),
            (15).ToString(),
            (16).ToString(),
            (17).ToString(),
            (18).ToString(),
            (19).ToString(),
            (20).ToString(),
            (21).ToString(),
            (22).ToString(),
            (23).ToString(),
            (24).ToString(),
            (25).ToString(),
            (26).ToString(),
            (27).ToString(),
            (28).ToString(),
            (29).ToString(),
            (30).ToString(),
            (31).ToString(),
            (32).ToString(),
            (33).ToString(),
            (34).ToString(),
            (35).ToString(),
            (36).ToString(),
            (37).ToString(),
            (38).ToString(),
            (39).ToString(),
            (40).ToString(),
            (41).ToString(),
            (42).ToString(),
            (43).ToString(),
            (44).ToString(),
            (45).ToString(),
            (46).ToString(),
            (47).ToString(),
            (48).ToString(),
            (49).ToString(),
            (50).ToString(),
            (51).ToString(),
            (52).ToString(),
            (53).ToString(),
            (54).ToString(),
            (55).ToString(),
            (56).ToString(),
            (57).ToString(),
            (58).ToString(),
            (59).ToString(),
            (60).ToString(),
            (61).ToString(),
            (62).ToString(),
            (63).ToString(),
            (64).ToString(),
            (65).ToString(),
            (66).ToString(),
            (67).ToString(),
            (68).ToString(),
            (69).ToString(),
            (70).ToString(),
            (71).ToString(),
            (72).ToString(),
            (73).ToString(),
            (74).ToString(),
            (75).ToString(),
            (76).ToString(),
            (77).ToString(),
            (78).ToString(),
            (79).ToString(),
            (80).ToString(),
            (81).ToString(),
            (82).ToString(),
            (83).ToString(),
            (84).ToString(),
            (85).ToString(),
            (86).ToString(),
            (87).ToString(),
            (88).ToString(),
            (89).ToString(),
            (90).ToString(),
            (91).ToString(),
            (92).ToString(),
            (93).ToString(),
            (94).ToString(),
            (95).ToString(),
            (96).ToString(),
            (97).ToString(),
            (98).ToString(),
            (99).ToString()
        };

        /// <summary>
        /// Serves both as the first reel entry and as the marker that no age has been chosen.
        /// </summary>
        public const string  AgeItem = "AGE";

        /// <summary>
        /// The reel shows five entries at once.
        /// </summary>
        public override int MaxVisibleCount => 5;
        
        /// <summary>
        /// Passes the same items to the base class and to Initialize, with the given value as the
        /// initial selection.
        /// </summary>
        public AgeGatePopupItemsContent(string value) : base(items)
        {
            Initialize(items, value);
        }
    }
    
    
    [NotUniquePerMoment(100)]
    [SceneResource("Popups/AgeGate/ageItem.object", SceneAspect.None)]
    public class AgeTextScrollUiControl : TextScrollNode
    {
        
        #region SceneObjects
        [SceneObjectAutoInit, CanBeNull]
        protected BitmapTextNode _ageText;
        #endregion

        public AgeTextScrollUiControl(ContainerNode rootNode) : base(rootNode)
        {
        }

        /// <summary>
        /// Write-only: each reel entry's text goes straight into its AgeText node.
        /// </summary>
        public override string Text
        {
            set
            {
                _ageText.TextRenderer.Text = value;
            }
        }
        
        /// <summary>
        /// AgeText is found before the base initialization runs.
        /// </summary>
        protected override void InitializeComponents()
        {
            _ageText = _sceneObject.FindById<BitmapTextNode>("AgeText");
            
            base.InitializeComponents();
        }
    }
}
