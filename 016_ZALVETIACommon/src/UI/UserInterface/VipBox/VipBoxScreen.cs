/*
 * Runs the VIP chat popup: after InitializeComponents finds the scene nodes, OnInitialize records
 * layout defaults, attaches the manager photo and limit message, hooks keyboard and input events
 * and builds a chat table bound to a list of message models. Callers add messages with
 * AddChatMessageAsync, which measures each row with a temporary view before appending its model,
 * and replace them with UpdateMessage. Typed text drives the send button, whose click raises
 * SendMessageBtnClicked with the trimmed text. Keyboard events shift the whole scene by an offset
 * and put it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero;
using Evtero.Ext;
using Evtero.Glyph;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Evtero.Utils;
using Slots.Common.Models;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.Utils;
using System.Threading.Tasks;
using Evtero.Fsm;

namespace ZALVETIA.Common.UI.UserInterface.VipBox
{
    [SceneResource("Chat/VIPBox/sceneVIPBoxChat.object")]
    public class VipBoxScreen : PopupV3Layout<Unit>, IVipBoxScreen
    {
        private readonly IUiControlFactory _uiControlFactory;
        private readonly Slots.Common.SlotsGame _game;
        private readonly WebImageLoader _webImageLoader;
        private WebImageNode _imageObject;
        private Vector2D _scenePosition;
        private Vector2D _scenePositionWithOffset;
        private float _sceneOffset;
        /// <summary>
        /// Rows of the chat table; each model's Id is used to reject duplicates and to find the
        /// message UpdateMessage replaces.
        /// </summary>
        private readonly DynamicTableListModel<VipBoxMessageBaseItemModel> _chatMessages;
        private TableNode _chatTable;
        /// <summary>
        /// These three are captured once in OnInitialize so the input panel position, input height
        /// and text alpha can be restored or compared against later.
        /// </summary>
        private float _defaultTypePanelContainerPositionY;
        private float _defaultTypePanelHeight;
        private byte _defaultTextAlpha;
        /// <summary>
        /// Set from the keyboard events; decides whether sending or deinitializing hides the
        /// keyboard.
        /// </summary>
        private bool _isKeyboardOpened;
        /// <summary>
        /// Tracks whether OnSendMessageBtnClicked is attached to the send button, so it is attached
        /// at most once.
        /// </summary>
        private bool _sendBtnClickIsEnabled;
        /// <summary>
        /// Bumped on every initialize and deinitialize; OnInitialize compares it after its await to
        /// tell whether the screen was torn down or restarted meanwhile.
        /// </summary>
        private int _initVersion;

        /// <summary>
        /// Divisor for the keyboard offset: 2 on 4:3 scenes, 1.5 otherwise, so 4:3 scenes shift by
        /// a smaller share of the projection height.
        /// </summary>
        private float _upItemCoefficient { get; set; }

        /// <summary>
        /// Trimmed input of this length or longer shows the limit message and disables sending.
        /// </summary>
        private const int MaxCharactersLimit = 2000;

        /// <summary>
        /// Alpha byte given to the input text while it is over the limit, in place of the captured
        /// default.
        /// </summary>
        private const int MaxCharactersStateAlpha = 50;

        /// <summary>
        /// Raised with the trimmed, non-blank input when the send button is clicked.
        /// </summary>
        public event Action<string> SendMessageBtnClicked;

        protected WidgetNode _chatArea;
        protected ControlNode _accountPanel;
        protected ControlNode _typePanel;
        protected ButtonNode _sendBtn;
        protected ButtonNode _closeBtn;
        protected ControlNode _scrollBarVertical;
        protected MultilineBitmapTextNode _messageStatus;
        protected BitmapTextNode _nameSupport;
        protected ControlNode _photoPlaceHolder;
        protected LinearLayoutGroupNode _container;
        protected IReadOnlyCollection<ControlNode> _scrollBarVerticalScrollBarContainer;
        protected SpriteLayoutElementNode _typeInputBG;
        protected TextBlockEditorNode _typeInput;
        protected LinearLayoutGroupNode _maxCharactersPlaceholderBounds;
        protected NinePatchScrollBarNode _scrollBar;
        protected MultilineBitmapTextNode _editText;
        protected ControlNode _pipe;
        protected BoundsLayoutElementNode _maxCharPlaceholder;

        public VipBoxScreen(ContainerNode node, IUiControlFactory uiControlFactory, Slots.Common.SlotsGame game,
            WebImageLoader webImageLoader) : base(node)
        {
            _uiControlFactory = uiControlFactory;
            _game = game;
            _webImageLoader = webImageLoader;
            _upItemCoefficient = _game.DeviceScreen.SceneAspectRatio == AspectRatio.Aspect4X3 ? 2f : 1.5f;
            // Starts empty; InitializeChatArea binds the table to this same list instance, so
            // later Add, AddAt and RemoveAt calls change the table's rows.
            _chatMessages = new DynamicTableListModel<VipBoxMessageBaseItemModel>(new List<VipBoxMessageBaseItemModel>(), 1);
        }

        protected override async void OnInitialize()
        {
            base.OnInitialize();
            // Local copy of the incremented version, checked once the await resumes.
            var initVersion = ++_initVersion;

            // Wraps each bounds element whose flags include Width or Height in a
            // ScalableLayoutNode added as a child of the screen.
            _sceneObject.FindByType<BoundsLayoutElementNode>().Where(x => x.LayoutElementFlags.HasFlag(LayoutElementFlags.Width) || x.LayoutElementFlags.HasFlag(LayoutElementFlags.Height))
                .ForEach(x => AddChild(new ScalableLayoutNode(x)));

            _defaultTypePanelContainerPositionY = _container.TransformModel.PositionY;
            _defaultTypePanelHeight = _typeInput.View.TextBlockRenderer.FormatBounds.Height;
            _defaultTextAlpha = _typeInput.TransformModel.ColorA;
            _scenePosition = _sceneObject.TransformModel.Position;
            // The offset is the projection height divided by the coefficient, e.g. a height of
            // 1080 gives 720 on a non-4:3 scene; the shifted position subtracts it from Y.
            _sceneOffset = Game.RenderContext.DeviceContext.ProjectionState.Description.Planes.Height /
                           _upItemCoefficient;
            _scenePositionWithOffset = new Vector2D(_scenePosition.X, _scenePosition.Y - _sceneOffset);

            _imageObject = new WebImageNode(Game, _webImageLoader, false);
            // Alpha blending lets transparent pixels of the downloaded photo show the placeholder
            // behind them.
            _imageObject.RenderStates.BlendState = Game.RenderSupport.BlendStatesManager.AlphaBlend;

            _photoPlaceHolder.AddChild(_imageObject);

            // OnInitialize is async void, so the events below are hooked and the chat table is
            // created only after this await ends; anything called on the screen before then finds
            // _chatTable still null. A deinitialize during the wait leaves them undone.
            var maxCharactersLimitMessage = await _uiControlFactory.CreateAndInitializeAsync<VipBoxMaximumCharactersLimitMessage>();

            // A mismatch means OnDeinitialize or another OnInitialize ran during the await, so the
            // new message node is disposed instead of attached.
            if (initVersion != _initVersion)
            {
                maxCharactersLimitMessage.Dispose();
                return;
            }
            
            _maxCharPlaceholder.AddChild(maxCharactersLimitMessage);
            // Hidden until the trimmed input reaches the limit.
            _maxCharPlaceholder.Visible = false;
            Game.Platform.SoftInput.ShowingKeyboard += OnKeyboardShowing;
            Game.Platform.SoftInput.HidingKeyboard += OnKeyboardHiding;
            _typeInput.EditableText.TextChanged += OnTypeInputTextChanged;
            _typeInput.View.TextBlockRenderer.GlyphBlockProvider.Changed += OnTypeInputViewChanged;
            
            InitializeChatArea();
        }

        protected override void OnDeinitialize()
        {
            // Makes any OnInitialize still awaiting see a stale version and dispose its message
            // node.
            _initVersion++;
            // The click handler is removed here too, since it stays attached while the input holds
            // valid text.
            _sendBtn.Clicked -= OnSendMessageBtnClicked;
            Game.Platform.SoftInput.ShowingKeyboard -= OnKeyboardShowing;
            Game.Platform.SoftInput.HidingKeyboard -= OnKeyboardHiding;
            _typeInput.EditableText.TextChanged -= OnTypeInputTextChanged;
            _typeInput.View.TextBlockRenderer.GlyphBlockProvider.Changed -= OnTypeInputViewChanged;
            
            if (_isKeyboardOpened)
            {
                // The hiding handler is already detached above, so this Hide does not run
                // OnKeyboardHiding and the scene position is not reset by it.
                Game.Platform.SoftInput.Hide();
            }

            _maxCharPlaceholder.RemoveAllChildren();
            _photoPlaceHolder.RemoveAllChildren();
            // Null-conditional because the chat table exists only once OnInitialize has passed its
            // await.
            _chatTable?.Deinitialize();

            base.OnDeinitialize();
        }

        private void OnKeyboardShowing()
        {
            _isKeyboardOpened = true;
            // Moves the scene to the shifted position computed in OnInitialize while the keyboard
            // is up.
            _sceneObject.TransformModel.Position = new Vector2D(_scenePositionWithOffset.X, _scenePositionWithOffset.Y);
        }

        private void OnKeyboardHiding()
        {
            _isKeyboardOpened = false;
            _sceneObject.TransformModel.Position = new Vector2D(_scenePosition.X, _scenePosition.Y);
        }

        private void OnTypeInputTextChanged(string text)
        {
            // Alpha is reset first; the limit branch below then lowers it again.
            _typeInput.TransformModel.ColorA = _defaultTextAlpha;

            // Length is measured after trimming, so surrounding whitespace never counts, e.g. 2005
            // characters with ten surrounding spaces give 1995 and keep sending enabled.
            var input = text.Trim();
            
            if (input.Length >= MaxCharactersLimit)
            {
                ShowMaxCharactersLimitMessage();
                DisableSendButton();
            }
            else if (input.Length == 0)
            {
                // Whitespace-only text trims to empty and disables sending without showing the
                // limit message.
                HideMaxCharactersLimitMessage();
                DisableSendButton();
            }
            else
            {
                HideMaxCharactersLimitMessage();
                EnableSendButton();
            }
        }

        private void ShowMaxCharactersLimitMessage()
        {
            _maxCharPlaceholder.Visible = true;
            _typeInput.TransformModel.ColorA = MaxCharactersStateAlpha;
        }

        private void HideMaxCharactersLimitMessage()
        {
            _maxCharPlaceholder.Visible = false;
            _typeInput.TransformModel.ColorA = _defaultTextAlpha;
        }

        private void DisableSendButton()
        {
            // Visual state and click handling change together, so a button that looks disabled
            // never sends.
            SendBtn_Disable();
            DisableSendButtonClick();
        }

        private void EnableSendButton()
        {
            SendBtn_Up();
            EnableSendButtonClick();
        }

        private void EnableSendButtonClick()
        {
            // Without this check repeated enables would stack handlers and one click would raise
            // SendMessageBtnClicked several times.
            if (_sendBtnClickIsEnabled)
            {
                return;
            }

            _sendBtn.Clicked += OnSendMessageBtnClicked;
            _sendBtnClickIsEnabled = true;
        }

        private void DisableSendButtonClick()
        {
            if (!_sendBtnClickIsEnabled)
            {
                return;
            }

            _sendBtn.Clicked -= OnSendMessageBtnClicked;
            _sendBtnClickIsEnabled = false;
        }

        private void OnTypeInputViewChanged()
        {
            // Growth of the input beyond its initial height moves the panel by the same amount,
            // e.g. default 40 and current 100 give a diff of 60 and PositionY of the default minus
            // 60; a shorter input gives a negative diff.
            var heightDiff = _typeInput.View.TextBlockRenderer.FormatBounds.Height - _defaultTypePanelHeight;

            _container.TransformModel.PositionY = _defaultTypePanelContainerPositionY - heightDiff;
        }

        private void OnSendMessageBtnClicked()
        {
            // Reads the editor text again at click time and sends only non-blank trimmed text,
            // then clears the input.
            var input = _typeInput.EditableText.Text.Trim();

            if (!string.IsNullOrWhiteSpace(input))
            {
                SendMessageBtnClicked?.Invoke(input);

                _typeInput.EditableText.Text = string.Empty;
            }

            // With the keyboard open, hiding it lets OnKeyboardHiding restore the scene position;
            // otherwise the input panel goes back to its captured Y.
            if (_isKeyboardOpened)
            {
                Game.Platform.SoftInput.Hide();
            }
            else
            {
                _container.TransformModel.PositionY = _defaultTypePanelContainerPositionY;
            }
        }

        /// <summary>
        /// Adds a row unless a message with this id already exists; messageType picks the model and
        /// view types, and a value outside the three cases creates nothing. The view is made only
        /// to measure the row: after SetData its height pushes the scroll offset, the model is
        /// appended and the view is disposed, while the table builds its own views through the
        /// binding factories.
        /// </summary>
        public async Task AddChatMessageAsync(string id, string text, VipBoxMessageType messageType)
        {
            if (_chatMessages.Any(m => m.Id == id))
            {
                return;
            }

            VipBoxMessageBaseItem barItem = null;
            VipBoxMessageBaseItemModel chatMessageModel = null;

            switch (messageType)
            {
                case VipBoxMessageType.User:
                    chatMessageModel = new VipBoxMessageUserItemModel()
                    {
                        Id = id,
                        Text = text,
                        RowWidth = _chatArea.BoundingRect.Width
                    };

                    barItem = await _uiControlFactory.CreateAndInitializeAsync<VipBoxMessageUserItem>();
                    break;
                case VipBoxMessageType.Manager:
                    chatMessageModel = new VipBoxMessageManagerItemModel
                    {
                        Id = id,
                        Text = text,
                        RowWidth = _chatArea.BoundingRect.Width
                    };

                    barItem = await _uiControlFactory.CreateAndInitializeAsync<VipBoxMessageManagerItem>();
                    break;
                case VipBoxMessageType.NotDelivered:
                    chatMessageModel = new VipBoxMessageUserNotDeliveredItemModel
                    {
                        Id = id,
                        Text = text,
                        RowWidth = _chatArea.BoundingRect.Width
                    };

                    barItem = await _uiControlFactory.CreateAndInitializeAsync<VipBoxMessageUserNotDeliveredItem>();
                    break;
            }

            if (barItem != null)
            {
                // Checked again because another call may have added the same id while this one
                // awaited view creation.
                if (_chatMessages.Any(m => m.Id == id))
                {
                    barItem.Dispose();
                    return;
                }

                barItem.SetData(chatMessageModel);

                // The offset uses the content height before the model is added plus the new row's
                // height.
                AdjustChatTableScrollHeight(barItem.BoundingRect.Height);

                _chatMessages.Add(chatMessageModel);

                barItem.Dispose();
            }
        }

        public void UpdateMessage(string oldId, string newId, string text, bool notDelivered)
        {
            var foundItem = _chatMessages.FirstOrDefault(m => m.Id == oldId);

            if (foundItem == null)
            {
                return;
            }

            var foundItemIndex = _chatMessages.IndexOf(foundItem);

            // Removing and reinserting at the same index keeps the message in place while
            // switching its model type and id.
            _chatMessages.RemoveAt(foundItemIndex);

            if (notDelivered)
            {
                _chatMessages.AddAt(foundItemIndex,
                    new VipBoxMessageUserNotDeliveredItemModel()
                    {
                        Id = newId,
                        Text = text,
                        RowWidth = _chatArea.BoundingRect.Width
                    });

                // Scrolls to the bottom only when content overflows the viewport, e.g. content
                // 1000 and viewport 600 scroll to Y 400; only the not-delivered branch does this.
                if (_chatTable.ContentSize.Height > _chatTable.ViewportSize.Height)
                {
                    _chatTable.ScrollTo(new Vector2D(_chatTable.ContentOffset.X,
                        _chatTable.ContentSize.Height - _chatTable.ViewportSize.Height));
                }
            }
            else
            {
                _chatMessages.AddAt(foundItemIndex,
                    new VipBoxMessageUserItemModel()
                    {
                        Id = newId,
                        Text = text,
                        RowWidth =_chatArea.BoundingRect.Width
                    });
            }
        }

        private void SetManagerName(string name)
        {
            _nameSupport.TextRenderer.Text = name;
        }

        private void SetManagerPhoto(string photoUrl)
        {
            _imageObject.Url = photoUrl;
        }

        private void SetManagerStatus(string status)
        {
            _messageStatus.TextRenderer.Text = status;
        }

        /// <summary>
        /// The photo URL goes to the WebImageNode created in OnInitialize, so this needs
        /// OnInitialize to have run.
        /// </summary>
        public void SetManager(string name, string photoUrl, string status)
        {
            SetManagerName(name);
            
            SetManagerPhoto(photoUrl);
            
            SetManagerStatus(status);
        }

        /// <summary>
        /// Maps each message model type to its view type and a view factory, so the table can build
        /// the right row view for each model in _chatMessages.
        /// </summary>
        private void InitializeChatArea()
        {
            var binding = new DataViewBindingEx();
            binding.Bind<VipBoxMessageManagerItemModel, VipBoxMessageManagerItem>();
            binding.Bind<VipBoxMessageUserItemModel, VipBoxMessageUserItem>();
            binding.Bind<VipBoxMessageUserNotDeliveredItemModel, VipBoxMessageUserNotDeliveredItem>();

            binding.RegisterViewFactory<VipBoxMessageManagerItem>(() =>
                _uiControlFactory.CreateAndInitialize<VipBoxMessageManagerItem>());

            binding.RegisterViewFactory<VipBoxMessageUserItem>(() =>
                _uiControlFactory.CreateAndInitialize<VipBoxMessageUserItem>());

            binding.RegisterViewFactory<VipBoxMessageUserNotDeliveredItem>(() =>
                _uiControlFactory.CreateAndInitialize<VipBoxMessageUserNotDeliveredItem>());

            _chatTable = CreateChatTable(binding);

            _chatTable.VerticalBar = _scrollBar;
            _chatTable.DataModel = _chatMessages;
            // Set again with the chat area's full rectangle, position included, while
            // CreateChatTable built it from the size alone.
            _chatTable.BoundingRect = _chatArea.BoundingRect;
            _chatTable.Initialize();

            _chatArea.AddChild(_chatTable);
        }

        private TableNode CreateChatTable(DataViewBindingEx binding)
        {
            // Column width equals the chat area width, the same value given to each message model
            // as RowWidth.
            return new TableNode(_chatArea.Game, binding, 0)
            {
                BoundingRect = new Rectangle(_chatArea.BoundingRect.Size()),
                DefaultColumnWidth = _chatArea.BoundingRect.Size().Width,
                DefaultRowResizeMode = ResizeMode.Percentage
            };
        }

        private void AdjustChatTableScrollHeight(int height)
        {
            // Keeps the newest row in view: the offset is content height plus the new row's height
            // minus the viewport, floored at zero, e.g. 800 + 120 − 600 = 320, while 300 + 100 −
            // 600 gives 0.
            _chatTable.ContentOffset = new Vector2D(0f,
                Math.Max(0, _chatTable.ContentSize.Height + height - _chatTable.ViewportSize.Height));
        }

        /// <summary>
        /// The SendBtn_ and CloseBtn_ methods send string events to the buttons' state machines,
        /// using the same strings as the constants in States.
        /// </summary>
        public void SendBtn_NoSoundHover()
        {
            _sendBtn.StateMachine.SendEvent("noSoundHover");
        }

        public void SendBtn_YesSoundHover()
        {
            _sendBtn.StateMachine.SendEvent("yesSoundHover");
        }

        public void SendBtn_Disable()
        {
            _sendBtn.StateMachine.SendEvent("disable");
        }

        public void SendBtn_Up()
        {
            _sendBtn.StateMachine.SendEvent("up");
        }

        public void CloseBtn_Up()
        {
            _closeBtn.StateMachine.SendEvent("up");
        }

        /// <summary>
        /// Later lookups search inside nodes found earlier, so the scene must keep this nesting,
        /// and OnInitialize reads these fields.
        /// </summary>
        protected override void InitializeComponents()
        {
            _chatArea = _sceneObject.FindById<WidgetNode>("ChatArea");
            _accountPanel = _sceneObject.FindById<ControlNode>("AccountPanel");
            _typePanel = _sceneObject.FindById<ControlNode>("TypePanel");
            _sendBtn = _sceneObject.FindById<ButtonNode>("SendBtn");
            _closeBtn = _sceneObject.FindById<ButtonNode>("CloseBtn");
            _scrollBarVertical = _sceneObject.FindById<ControlNode>("ScrollBarVertical");
            _messageStatus = _accountPanel.FindById<MultilineBitmapTextNode>("MessageStatus");
            _nameSupport = _accountPanel.FindById<BitmapTextNode>("NameSupport");
            _photoPlaceHolder = _accountPanel.FindById<ControlNode>("PhotoPlaceHolder");
            _container = _typePanel.FindById<LinearLayoutGroupNode>("container");
            // FindAllById returns every node with this id, kept as a read-only collection.
            _scrollBarVerticalScrollBarContainer = _scrollBarVertical.FindAllById<ControlNode>("ScrollBarContainer");
            _typeInputBG = _container.FindById<SpriteLayoutElementNode>("TypeInputBG");
            _typeInput = _container.FindById<TextBlockEditorNode>("TypeInput");
            _maxCharactersPlaceholderBounds = _container.FindById<LinearLayoutGroupNode>("MaxCharactersPlaceholderBounds");
            _scrollBar = _sceneObject.FindById<NinePatchScrollBarNode>("ScrollBar");
            _editText = _typeInput.FindById<MultilineBitmapTextNode>("editText");
            _pipe = _typeInput.FindById<ControlNode>("pipe");
            _maxCharPlaceholder = _maxCharactersPlaceholderBounds.FindById<BoundsLayoutElementNode>("MaxCharPlaceholder");
            base.InitializeComponents();
        }

        /// <summary>
        /// Event names for the button state machines, matching the strings the SendBtn_ and
        /// CloseBtn_ methods send.
        /// </summary>
        public static class States
        {
            public const string NoSoundHover = "noSoundHover";

            public const string YesSoundHover = "yesSoundHover";

            public const string Disable = "disable";

            public const string Up = "up";
        }
    }
}
