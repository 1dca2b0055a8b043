/*
 * Runs one round of the game on a scene it is handed: loading wires up the button components and
 * the round's execute section, and Start, Pause and Stop switch their input on and off. Every
 * message or animation goes through Execute, which first passes the message to each component and
 * then runs the execute-section method of that name on the scene. Completion of an executed method
 * comes back through OnExecuteEnded, which turns it into OnFihished, preceded by OnEnded after the
 * finish animation, for MiniGameOld to handle. Touches become OnSendMessage in selection rounds
 * and OnFihished in other rounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Components;
using System.Threading.Tasks;
using Evtero.Scene.V3;
using MinigameEngine.Core;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Messaging;
using MinigameEngine.Infrastructure.Enums;
using MinigameEngine.Infrastructure.Executor;
using MinigameEngine.Infrastructure.Interface;
using Evtero.Content;

namespace ZALVETIA.Machines.Minigame.MiniGame25
{
    [Obsolete("Old Engine Do not use. Only for BunnyBarn support.")]
    public class RoundOld : EventBaseEntity, IRound
    {
        /// <summary>
        /// Executed on every Load; OnExecuteEnded ignores its completion, so loading never looks
        /// like a finished round.
        /// </summary>
        private const string InitExecuteMethodName = "InitRound";

        private List<IRoundComponent> _components;
        private IButtonsComponent _buttonsComponent;
        private MiniGameExecute _executer;
        private readonly IEnumerable<ComponentConfiguration> _componentConfigurations;
        private IRoundMessage _roundMessage;
        private readonly ICommonService _commonService;
        private readonly IResourceManager _resourceManager;
        public bool Jump { get; set; }

        public event EventHandler OnEnded;
        /// <summary>
        /// These two events start with an empty handler, so they are never null.
        /// </summary>
        public event EventHandler<IGameMessage> OnFihished = (a, b) => { };
        public event EventHandler<IGameMessage> OnSendMessage = (a, b) => { };

        public RoundOld(RoundConfiguration roundConfiguration, ICommonService service, IResourceManager resourceManager)
        {
            _componentConfigurations = roundConfiguration.Components;
            _commonService = service;
            _resourceManager = resourceManager;
            Name = roundConfiguration.Name;
            Type = roundConfiguration.Type;
            SceneFile = roundConfiguration.Scene;
            Return = roundConfiguration.Returns;
            SceneAlign = roundConfiguration.SceneAlign;
            DimPercent = roundConfiguration.DimPercent;

            // Without an execute section there is no executer: Execute then returns false,
            // PlayFinishAnimation raises OnEnded at once, and no finished event comes from
            // executions.
            if (roundConfiguration.ExecuteSection != null)
            {
                _executer = new MiniGameExecute(roundConfiguration.ExecuteSection);
                MiniGameExecute.IsSoundEnabled = true;
            }
        }

        public RoundType Type { get; private set; }
        public IContentManager RoundContentManager { get; private set; }
        public string Name { get; private set; }
        public string SceneFile { get; private set; }
        public ContainerNode OriginalScene { get; private set; }
        public ContainerNode Scene { get; private set; }
        public SceneAlign SceneAlign { get; private set; }
        public RoundReturn Return { get; private set; }
        public bool IsStarted { get; private set; }       
        public double DimPercent { get; private set; }

        public Task Load(ContainerNode roundScene, IRoundMessage message)
        {
            SharedExecutes.Instance.ClearUnused(Name);
            // The scene is set before the init method runs so that Execute targets it. Components
            // from an earlier load are disposed and nulled first, and new ones are created only
            // after init, so the init message reaches no components.
            Scene = OriginalScene = roundScene;
            CenterScene(roundScene);
            if (_components != null)
            {
                foreach (var component in _components)
                {
                    component.Dispose();
                }
                _components = null;
            }
            Execute(InitExecuteMethodName, message);
            _components = CreateComponents(roundScene);
            // Exactly one buttons component is required; Single throws if the configuration yields
            // none or several.
            _buttonsComponent = _components.OfType<IButtonsComponent>().Single();
            _buttonsComponent.OnTouch += OnUserTouch;
            if (_executer != null)
            {
                // Unload removes this handler again, so each Load is expected to be followed by
                // Unload before the next load.
                _executer.OnExecuteEnded += OnExecuteEnded;
            }
            // Input stays off until Start.
            EnableComponents(false);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Disposes the scene and detaches handlers but keeps the components and the executer,
        /// which the next Load or Dispose release.
        /// </summary>
        public void Unload()
        {
            if (Scene != null)
            {
                Scene.Dispose();
                Scene = null;
            }
            if (RoundContentManager != null)
            {
                RoundContentManager.Dispose();
                RoundContentManager = null;
            }
            if (_executer != null)
            {
                _executer.OnExecuteEnded -= OnExecuteEnded;
            }
            if (_buttonsComponent != null)
            {
                _buttonsComponent.OnTouch -= OnUserTouch;
            }

            OriginalScene = null;
        }

        public void ProceedMessage(IRoundMessage message)
        {
            if (message == null)
            {
                return;
            }

            // The message is kept so the finished event can carry it back, and its Result name,
            // for example PlayerSelection, picks the execute method.
            _roundMessage = message;
            Execute(message.Result.ToString(), message);
        }

        private void OnExecuteEnded(object sender, ExecuteArgs e)
        {
            // Start and init executions end silently; FinishAnimation raises OnEnded and then
            // OnFihished; any other method raises only OnFihished, carrying the last message given
            // to ProceedMessage.
            if (e.Element.Equals("StartAnimation") || e.Element.Equals(InitExecuteMethodName))
            {
                return;
            }
            if (e.Element.Equals("FinishAnimation"))
            {
                RaiseEvent(OnEnded, EventArgs.Empty);
            }
            RaiseEvent(OnFihished, new GameMessage { RoundMessage = _roundMessage});
        }

        public void Start()
        {
            EnableComponents(true);
            IsStarted = true;
        }

        public void PlayFinishAnimation()
        {
            // Runs with the shared empty message; if nothing executes, OnEnded is raised at once
            // so MiniGameOld still cleans up the round.
            if (!Execute("FinishAnimation", RoundMessageOld.Empty))
            {
                RaiseEvent(OnEnded, EventArgs.Empty);
            }
        }

        public void PlayFinishAnimation(IRoundMessage message)
        {
            // The given message is not passed on; the overload above uses the shared empty
            // message.
            PlayFinishAnimation();
        }

        public void PlayStartAnimation(IRoundMessage message)
        {
            Execute("StartAnimation", message);
        }

        public SelectionInfo GetSelectionInfo()
        {
            if (_buttonsComponent != null)
            {
                return _buttonsComponent.GetSelectionInfo();
            }
            
            return null;
        }

        /// <summary>
        /// Pause clears IsStarted, so MiniGameOld may start the round again; Stop leaves IsStarted
        /// set and also cleans up the executer.
        /// </summary>
        public void Pause()
        {
            EnableComponents(false);
            IsStarted = false;
        }

        public void Stop(bool b)
        {
            EnableComponents(false);
            if (_executer != null)
            {
                _executer.CleanUp(false);
            }
        }

        #region IDisposable

        public void Dispose()
        {
            Unload();
            if (_executer != null)
            {
                _executer.Dispose();
                _executer = null;
            }
            if (_components != null)
            {
                foreach (var component in _components)
                {
                    component.Dispose();
                }
                _components.Clear();
            }
        }

        #endregion

        private void OnUserTouch(object sender, SelectionEventArgs args)
        {
            // Selection rounds forward the touch for the game to report as a user selection; other
            // round types finish at once, carrying the share flag when a share component exists.
            if (Type == RoundType.Selection)
            {
                RaiseEvent(OnSendMessage, new GameMessage { SelectionArgs = args});
            }
            else
            {
                RaiseEvent(OnFihished, GetFinishResult());
            }
        }

        private IGameMessage GetFinishResult()
        {
            var messageArgs = new GameMessage();
            // SingleOrDefault throws if more than one share component is present.
            var shareComponent = _components.OfType<IShareComponent>().SingleOrDefault();
            if (shareComponent != null)
            {
                messageArgs.IsShare = shareComponent.IsShare;
            }
            return messageArgs;
        }

        private bool Execute(string method, IRoundMessage message)
        {
            if (_components != null)
            {
                foreach (IRoundComponent component in _components)
                {
                    component.ProceedMessage(message);
                }
            }

            // True only when an executer exists and reports that it ran the method.
            return _executer != null && _executer.Execute(Scene, method, message);
        }

        /// <summary>
        /// Only buttons and touchable configurations produce components, and any other types are
        /// skipped. Each one gets a fresh factory over the round's current Scene, which Load has
        /// already set.
        /// </summary>
        private List<IRoundComponent> CreateComponents(ContainerNode scene)
        {
            var components = new List<IRoundComponent>();
            foreach (var config in _componentConfigurations)
            {
                if (config.Type == ComponentType.Buttons || config.Type == ComponentType.Touchable)
                {
                    var factory = new CustomTouchableFactory(Scene, _resourceManager);
                    components.Add(factory.Create(config));
                }
            }
            return components;
        }

        private void EnableComponents(bool enable)
        {
            if (_components != null && _components.Any())
            {
                foreach (var component in _components)
                {
                    component.Enable = enable;
                }
            }
        }

        private void CenterScene(ContainerNode roundScene)
        {
            // None returns early; Full and X centre the scene and then fix slot coordinates, Slot
            // only fixes coordinates, and any other value throws.
            if (SceneAlign == SceneAlign.None)
            {
                return;
            }
            switch (SceneAlign)
            {
                case SceneAlign.Full:
                    _commonService.CenterSceneFullPosition(roundScene, roundScene.Game);
                    _commonService.FixSlotCoordinateSystemPosition(roundScene);
                    break;
                case SceneAlign.X:
                    _commonService.CenterScene(roundScene, roundScene.Game);
                    _commonService.FixSlotCoordinateSystemPosition(roundScene);
                    break;
                case SceneAlign.Slot:
                    _commonService.FixSlotCoordinateSystemPosition(roundScene);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
