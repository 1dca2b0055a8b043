/*
 * Holds one round of a minigame: its scene, the components built from configuration and an
 * optional executor that plays the named steps for incoming messages. Load hands the scene to the
 * round, runs the initial message and waits until that run reports its end before creating
 * components and hooking button touches. Afterwards each message updates parameters and components
 * and runs on the executor; the end of each run is turned into a finished event, an ended event
 * after the finish animation, or nothing for the init step. User touches become game messages sent
 * to the engine.
 */
using MinigameEngine.Core.Components;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Enums;
using MinigameEngine.Infrastructure.Executor;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;
using MinigameEngine.Infrastructure.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtero.Scene.V3;

namespace MinigameEngine.Core
{
	public class Round : EventBaseEntity, IRound, IDisposable
	{
		#region Fields

		public event EventHandler<IGameMessage> OnSendMessage;
		public event EventHandler<IGameMessage> OnFihished;
		public event EventHandler OnEnded;

		private readonly IEnumerable<ComponentConfiguration> _componentConfigurations;
		private List<IRoundComponent> _components;
		private List<IButtonsComponent> _buttonsComponent;

		private MiniGameExecute _executer;
		private readonly ParametersProcessor _parametersProcessor;
		private IRoundMessage _roundMessage;

		/// <summary>
		/// Set only during Load; the first end of an execution, or a null message, completes it.
		/// </summary>
		private TaskCompletionSource<bool> _loadingAwaiter;

		private readonly ICommonService _commonService;
		private readonly IResourceManager _resourceManager;

		#endregion


		public Round(RoundConfiguration roundConfiguration, TemplateHolder templateHolder, ICommonService service, IResourceManager resourceManager)
		{
			_commonService = service;
			_resourceManager = resourceManager;
			_componentConfigurations = roundConfiguration.Components;
			Name = roundConfiguration.Name;
			Type = roundConfiguration.Type;
			Jump = roundConfiguration.Jump;
			SceneFile = roundConfiguration.Scene;
			Return = roundConfiguration.Returns;
			SceneAlign = roundConfiguration.SceneAlign;
			DimPercent = roundConfiguration.DimPercent;
			IsFinalRound = roundConfiguration.IsFinalRound;

			if (roundConfiguration.ExecuteSection != null)
			{
				_executer = new MiniGameExecute(roundConfiguration.ExecuteSection, templateHolder, resourceManager);
			}

			_parametersProcessor = new ParametersProcessor(templateHolder.Parameters);
			if (roundConfiguration.ParametersSection != null)
			{
				_parametersProcessor.Add(ParametersParser.Load(roundConfiguration.ParametersSection));
			}
		}

		public RoundType Type { get; private set; }
		public string Name { get; private set; }
		public string SceneFile { get; private set; }
		public ContainerNode Scene { get; set; }
		public SceneAlign SceneAlign { get; private set; }
		public RoundReturn Return { get; private set; }
		public bool IsStarted { get; private set; }
		public bool Jump { get; private set; }
		public double DimPercent { get; private set; }
		public bool IsFinalRound { get; private set; }

		/// <summary>
		/// Components are still null while the initial message runs, so that message reaches only
		/// the parameters and the executor. They are created afterwards in a disabled state until
		/// Start.
		/// </summary>
		public async Task Load(ContainerNode roundScene, IRoundMessage message)
		{
			if (_executer != null)
			{
				_executer.OnExecuteEnded += OnExecuteEnded;
			}

			Scene = roundScene;
			CenterScene(roundScene);

			_loadingAwaiter = new TaskCompletionSource<bool>();
			ProceedMessage(message);
			await _loadingAwaiter.Task;
			_loadingAwaiter = null;

			_components = CreateComponents(roundScene);

			_buttonsComponent = _components.OfType<IButtonsComponent>().ToList();

			foreach (IButtonsComponent butt in _buttonsComponent)
			{
				butt.OnTouch += OnUserTouch;
			}

			EnableComponents(false);
		}

		public void Unload()
		{
			if (_executer != null)
			{
				_executer.OnExecuteEnded -= OnExecuteEnded;
			}

			if (_buttonsComponent != null)
			{
				foreach (IButtonsComponent butt in _buttonsComponent)
				{
					butt.OnTouch -= OnUserTouch;
				}
			}
		}

		public void ProceedMessage(IRoundMessage message)
		{
			if (message == null)
			{
				SetLoadAwaiter();
				return;
			}

			_roundMessage = message;
			// The executor step is the message's name when it has one, otherwise the text of its
			// result value.
			var method = String.IsNullOrEmpty(message.Name) ? message.Result.ToString() : message.Name;

			Execute(method, message);
		}

		/// <summary>
		/// Also releases the Load wait and starts the round when the latest message is a fresh
		/// StartMiniGame.
		/// </summary>
		private void OnExecuteEnded(object sender, ExecuteArgs e)
		{
			SetLoadAwaiter();
			StartCore(_roundMessage);

			if (e.Element.Equals(MessageResult.InitRound.ToString()))
			{
				return;
			}

			if (e.Element.Equals("FinishAnimation"))
			{
				RaiseEvent(OnEnded, EventArgs.Empty);
			}
			else
			{
				RaiseEvent(OnFihished, new GameMessage()
				{
					RoundMessage = _roundMessage
				});
			}
		}

		public void Start()
		{
			EnableComponents(true);
			IsStarted = true;
		}

		public void PlayFinishAnimation(IRoundMessage message)
		{
			Execute("FinishAnimation", message);
		}

		public void PlayStartAnimation(IRoundMessage message)
		{
			Execute("StartAnimation", message);
		}

		/// <summary>
		/// Only the first button component is asked; null is returned before Load or when there are
		/// none.
		/// </summary>
		public SelectionInfo GetSelectionInfo()
		{
			if (_buttonsComponent != null && _buttonsComponent.Any())
			{
				return _buttonsComponent.First().GetSelectionInfo();
			}

			return null;
		}

		public void Pause()
		{
			EnableComponents(false);
			IsStarted = false;
		}

		public void Stop(bool cleanup)
		{
			EnableComponents(false);
			if (_executer != null & cleanup)
			{
				_executer.CleanUp(false);
			}
		}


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
				foreach (var comp in _components)
				{
					comp.Dispose();
				}
				_components.Clear();
			}

			if (_parametersProcessor != null)
			{
				_parametersProcessor.Dispose();
			}
		}


		/// <summary>
		/// The final-round flag is the default end state; an active share component or any end-game
		/// component forces the message to end the game.
		/// </summary>
		private void OnUserTouch(object sender, SelectionEventArgs args)
		{
			if (!(sender is IButtonsComponent))
			{
				throw new ArgumentException("There are no buttons component");
			}

			var gm = new GameMessage()
			{
				SelectionArgs = args,
				RoundMessage = _roundMessage
			};

			gm.IsEnded = IsFinalRound;

			var shareComponent = _components.OfType<IShareComponent>().FirstOrDefault(c => c.Source.Active);
			if (shareComponent != null)
			{
				gm.IsShare = shareComponent.IsShare;
				gm.IsEnded = true;
			}

			var endGameComponent = _components.OfType<IEndGameComponent>().FirstOrDefault();
			if (endGameComponent != null)
			{
				gm.IsEnded = true;
			}

			RaiseEvent(OnSendMessage, gm);
		}

		/// <summary>
		/// Parameters are updated before components and the executor, so both see this message's
		/// values. Unless the message is forced, earlier executor work is cleaned up first. A true
		/// result from the executor leaves the end to its OnExecuteEnded event; otherwise the end
		/// is reported at once with this method name.
		/// </summary>
		private void Execute(string method, IRoundMessage message)
		{
			_parametersProcessor.ProceedMessage(message);
			if (_components != null)
			{
				foreach (var comp in _components)
				{
					comp.ProceedMessage(message);
				}
			}

			if (_executer != null)
			{
				if (!message.Force)
				{
					_executer.CleanUp(false);
				}
				if (_executer.Execute(Scene, method, message))
				{
					return;
				}
			}

			OnExecuteEnded(this, new ExecuteArgs(method));
		}


		/// <summary>
		/// Touchable and share entries are built by a touch factory over the scene, end-game
		/// entries get a plain component, and other types produce nothing.
		/// </summary>
		private List<IRoundComponent> CreateComponents(ContainerNode scene)
		{
			var res = new List<IRoundComponent>();

			foreach (ComponentConfiguration componentConfiguration in _componentConfigurations)
			{
				if (componentConfiguration.Type == ComponentType.Touchable ||
				    componentConfiguration.Type == ComponentType.Share)
				{
					var touchFactory = new TouchableFactory(scene);
					res.Add(touchFactory.Create(componentConfiguration));
				}

				if (componentConfiguration.Type == ComponentType.EndGame)
				{
					res.Add(new EndGameComponent());
				}
			}

			return res;
		}

		private void EnableComponents(bool enable)
		{
			if (_components != null)
			{
				foreach (var component in _components)
				{
					component.Enable = enable;
				}
			}
		}

		/// <summary>
		/// Height alignment leaves the scene where it is; unknown values throw.
		/// </summary>
		private void CenterScene(AbstractNode roundScene)
		{
			if (SceneAlign == SceneAlign.None)
				return;

			switch (SceneAlign)
			{
				case SceneAlign.Both:
					_commonService.CenterSceneFullPosition(roundScene, roundScene.Game);
					break;
				case SceneAlign.Width:
					_commonService.CenterScene(roundScene, roundScene.Game);
					break;
				case SceneAlign.Height:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		private void SetLoadAwaiter()
		{
			if (_loadingAwaiter != null)
			{
				_loadingAwaiter.SetResult(true);
			}
		}

		private void StartCore(IRoundMessage message)
		{
			if (message != null && message.Result == MessageResult.StartMiniGame && !message.IsRestore)
			{
				Start();
			}
		}
	}
}
