/*
 * Builds the intro and finish popups of a round and shows them over the round's scene. Create must
 * run first to supply the round, game, content manager and config. ShowIntroScene builds the intro
 * synchronously, centers it in a container the size of the scene, and wires the play button to
 * play the intro animation, then remove the container and re-enable touch. ShowFinishScreen builds
 * the finish scene on a worker task. It then runs setup and display on the game thread's
 * synchronization context: it fills in the texts, wires the back button, sends the win or lose
 * state and adds a dim layer. Dispose cancels and waits for that task, then deinitializes any
 * finish scene that was built.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions;
using Evtero.Components;
using Evtero.Content;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Ext.Scene;
using Evtero.Ext.Utils;
using Evtero.Fsm;
using Evtero.Resource.Scene.V2;
using Evtero.Scene.V1.Widgets;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using Evtero.Utils;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines;
using Slots.Common.Utils;
using ZALVETIA.Machines.Shared;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    /// <summary>
    /// Раунд с окнами выигрыша и проигрыша.
    /// </summary>
    public class PopupsRound : IDisposable
    {
        private Round m_currentRound;
        private IContentManager m_contentManager;
        private Game m_game;

        private ConfigReader m_configReader;

        /// <summary>
        /// Task from BuildFinishSceneAsync. Dispose cleans up only when this is non-null.
        /// </summary>
        private Task m_finishTask;

        /// <summary>
        /// Copy of the current source's token, read by the worker and by the continuation.
        /// </summary>
        private CancellationToken m_token;
        private CancellationTokenSource m_tokenSource;
        /// <summary>
        /// Written on the worker thread, then read on the game thread after the task completes. It
        /// stays null if the build was cancelled or failed.
        /// </summary>
        private SceneObject m_finishScene;

        /// <summary>
        /// Raised with the round, not this object, as sender when the finish popup's back button is
        /// released.
        /// </summary>
        public event EventHandler<CloseRequestEventArgs> CloseRequestPopup;
        public event EventHandler OnAfterCloseStartPopup;
        public event EventHandler<SceneObject> OnAfterAddFinishPopup; 
        public event EventHandler<FinishResult> OnPlayFinishSound;

        public SceneObject StartScene { get; private set; }

        public void Create(Round round, Game game, IContentManager contentManager, ConfigReader configReader)
        {
            m_currentRound = round;
            m_contentManager = contentManager;
            m_game = game;
            m_configReader = configReader;
        }

        public void ShowIntroScene()
        {
            // The round stays untouchable while the intro is shown. The play button handler turns
            // touch back on.
            m_currentRound.SetRoundTouchable(false);

            var startSceneBuilder = new SceneBuilder(m_currentRound.Game, m_contentManager);
            var sceneResource = m_contentManager.Load<SceneResource>(m_configReader.IntroSceneDescription.ScenePath + m_configReader.IntroSceneDescription.SceneFile);
            StartScene = startSceneBuilder.BuildSceneObject<SceneObject>("root", sceneResource);

            var startScContainer = new SceneObject(m_game);
            startScContainer.DrawOrder = int.MaxValue;
            startScContainer.Size = m_currentRound.Scene.GetSize();
            // The container has the scene's own size, so the centering offset works out to (0,0).
            startScContainer.TransformModel.Position = new Vector2D((m_currentRound.Scene.GetSize().Width - startScContainer.Size.Width) / 2, (m_currentRound.Scene.GetSize().Height - startScContainer.Size.Height) / 2);

            // Centers the intro in the container. For example, a 1280×720 container and an 800×600
            // intro give (240,60).
            StartScene.GetTransformModel().Position = new Vector2D((startScContainer.Size.Width - StartScene.GetSize().Width) / 2, (startScContainer.Size.Height - StartScene.GetSize().Height) / 2);
            startScContainer.AddChild(StartScene);

            if (m_configReader.IntroSceneDescription.DimIntroScene)
            {
                // The dim layer sits one draw order below the intro scene.
                DimScene(startScContainer, StartScene.DrawOrder - 1);
            }

            var btn = StartScene.FindById<SceneObject>(m_configReader.IntroSceneDescription.PlayButton);
            btn.TouchEvent += (o, e) =>
            {
                e.FilterEvent<UpEvent>(() =>
                {
                    m_currentRound.SoundManager.Play("start_button", false);
                    var stateContainer = StartScene.FindById<SceneObject>(m_configReader.IntroSceneDescription.IntroStateContainer);
                    // Falls back to the button itself when the configured state container is
                    // missing but the button's state machine has the intro animation state.
                    if (stateContainer == null && btn.StateMachine != null && ((AbstractState)btn.StateMachine).FindStateById<AbstractState>(m_configReader.IntroSceneDescription.IntroAnimation) != null)
                    {
                        stateContainer = btn;
                    }
                    // A null state means there is no intro animation, so the popup is removed and
                    // touch is restored at once.
                    var popupState = SetStateStartPopup(stateContainer);
                    if (popupState != null)
                    {
                        // One-shot handler on the Done of the state's enter action. It removes the
                        // container and re-enables touch once the animation finishes. It is
                        // attached before the event is sent so the end is not missed.
                        EventUtils.SubscribeFireOnceEvent(a => ((AbstractAction)popupState.EnterAction).Done += a, a => ((AbstractAction)popupState.EnterAction).Done -= a, () =>
                        {
                            RemoveStartPopup(startScContainer);
                            m_currentRound.SetRoundTouchable(true);
                        });

                        if (stateContainer != null)
                        {
                            stateContainer.StateMachine.SendEvent(new ParamEvent<string>(popupState.Id));
                        }
                        else
                        {
                            StartScene.StateMachine.SendEvent(new ParamEvent<string>(popupState.Id));
                        }
                    }
                    else
                    {
                        RemoveStartPopup(startScContainer);
                        m_currentRound.SetRoundTouchable(true);
                    }

                    // Swaps the looping intro song for looping background music when music is
                    // enabled.
                    if (m_configReader.IntroSceneDescription.IsBgMusicAvaible)
                    {
                        m_currentRound.SoundManager.Stop("start_bonus_song");
                        m_currentRound.SoundManager.Play("bg_music", true);
                    }
                });
            };

            // Attached to the round scene only after the button is wired.
            m_currentRound.Scene.AddChild(startScContainer);

            if (m_configReader.IntroSceneDescription.IsBgMusicAvaible)
            {
                m_currentRound.SoundManager.Play("start_bonus_song", true);
            }
        }

        private void RemoveStartPopup(SceneObject startScContainer)
        {
            // The container is deinitialized as it is removed, and only then is
            // OnAfterCloseStartPopup raised.
            m_currentRound.Scene.RemoveChild(startScContainer, ComponentRemoveMode.Deinitialize);

            if (OnAfterCloseStartPopup != null)
            {
                OnAfterCloseStartPopup(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns null when the container or its state machine is missing, or when the intro
        /// animation state isn't found.
        /// </summary>
        private AbstractState SetStateStartPopup(SceneObject stateContainer)
        {
            if (stateContainer != null && stateContainer.StateMachine != null)
            {
                return ((AbstractState)stateContainer.StateMachine).FindStateById<AbstractState>(m_configReader.IntroSceneDescription.IntroAnimation);
            }
            return null;
        }

        public void ShowFinishScreen(FinishResult result, int? finishStateIndex)
        {
            // Each call gets a new token source, which Dispose later cancels and disposes.
            m_tokenSource = new CancellationTokenSource();
            m_token = m_tokenSource.Token;
            m_finishTask = BuildFinishSceneAsync();
            m_finishTask.ContinueWith(continuation =>
            {
                // The continuation runs off the game thread. It does nothing if the task was
                // cancelled, cancellation was requested, or no scene was built.
                if (continuation.IsCanceled || m_token.IsCancellationRequested || m_finishScene == null)
                {
                    return;
                }
                // Send runs the setup on the game thread's context and blocks the continuation
                // until it finishes. InitializeFinishScene runs before AddFinishPopup.
                m_game.Platform.GameThreadEnvironment.SynchronizationContext.Send(x =>
                {
                    InitializeFinishScene(result, finishStateIndex);
                    AddFinishPopup(result);
                }, null);
            });
        }

        private void AddFinishPopup(FinishResult result)
        {
            // If the round or its scene is gone, the popup is never shown and no finish sound
            // event is raised.
            if (m_currentRound != null && m_currentRound.Scene != null)
            {
                m_currentRound.Scene.AddChild(m_finishScene);

                // Reads Parent, so this must follow AddChild. It centers the popup in the round
                // scene the same way the intro is centered.
                m_finishScene.GetTransformModel().Position =
                            new Vector2D((m_finishScene.Parent.Size.Width - m_finishScene.Size.Width)/2,
                                        (m_finishScene.Parent.Size.Height - m_finishScene.Size.Height)/2);

                // The dim layer is added to the round scene one below the popup. The popup's
                // DrawOrder is already int.MaxValue here, so the layer gets int.MaxValue − 1.
                DimScene(m_currentRound.Scene, m_finishScene.DrawOrder - 1);

                if (OnPlayFinishSound != null)
                {
                    OnPlayFinishSound(this, result);
                }
            }
        }

        private void FillFinishScreenTotalWin(SceneObject scene, FinishResult result)
        {
            // The win or lose text ids are chosen by isWinning. totalWin is cast to int before
            // comma formatting.
            foreach (var textSceneObject in scene.FindAllById<BitmapTextSceneObject>(result.isWinning ? m_configReader.FinishSceneDescription.WinText : m_configReader.FinishSceneDescription.LoseText))
            {
                ((AbstractTextRendererSceneObject)textSceneObject).TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber((int)result.totalWin);
                Utils.FixTextScale(textSceneObject);
            }
        }

        private void FillFininshScreenFormula(SceneObject scene, FinishResult result)
        {
            foreach (var textSceneObject in scene.FindAllById<BitmapTextSceneObject>(result.isWinning ? m_configReader.FinishSceneDescription.FormulaWinText : m_configReader.FinishSceneDescription.FormulaLoseText))
            {
                // The formula is written only for a nonzero bet, which keeps the division defined.
                // For example, totalWin 500 and initialBet 50 give "10 x 50 = 500". For a zero bet
                // the text stays as built, but its scale is still fixed.
                if (Math.Abs(result.initialBet) > 0)
                {
                    ((AbstractTextRendererSceneObject)textSceneObject).TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(result.totalWin / result.initialBet) + " x " + StringFormater.StringSeparatedByCommaFromNumber(result.initialBet) + " = " + StringFormater.StringSeparatedByCommaFromNumber(result.totalWin);
                }
                Utils.FixTextScale(textSceneObject);
            }
        }

        private Task BuildFinishSceneAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    var finishSceneBuilder = new SceneBuilder(m_game, m_contentManager);
                    var sceneResource = m_contentManager.Load<SceneResource>(m_configReader.FinishSceneDescription.ScenePath + m_configReader.FinishSceneDescription.SceneFile);
                    // Cancellation is checked between loading and building. The exception is
                    // caught, so a cancel at that point leaves m_finishScene null and the
                    // continuation returns early.
                    m_token.ThrowIfCancellationRequested();
                    m_finishScene = finishSceneBuilder.BuildSceneObject<SceneObject>("root", sceneResource);
                }
                catch (OperationCanceledException)
                {
                }
            }, m_token);
        }

        private void InitializeFinishScene(FinishResult result, int? finishStateIndex)
        {
            var scene = m_finishScene;
            // Initialize runs on the game thread before any lookups by id.
            scene.Initialize();

            var finishContainer = scene.FindById<SceneObject>(m_configReader.FinishSceneDescription.FinishStateContainer);

            FillFinishScreenTotalWin(scene, result);
            FillFininshScreenFormula(scene, result);

            var checkbox = scene.FindById<AbstractButton>(m_configReader.FinishSceneDescription.CheckBox);
            // The checkbox is hidden whenever it exists.
            if (checkbox != null) checkbox.Hidden = true;

            scene.FindById<SceneObject>(result.isWinning ? m_configReader.FinishSceneDescription.BackButtonWin : m_configReader.FinishSceneDescription.BackButtonLose)
                    .TouchEvent += (o, e) =>
                    {
                        e.FilterEvent<UpEvent>(() =>
                        {
                            CloseRequestEventArgs args = new CloseRequestEventArgs(null);
                            if (checkbox != null && checkbox.Down)
                            {
                                args = new CloseRequestEventArgs(null);
                            }
                        
                            // Raises the close request, then removes and deinitializes the popup
                            // if the round scene still exists.
                            if (CloseRequestPopup != null)
                            {
                                CloseRequestPopup(m_currentRound, args);
                            }
                            if (m_currentRound.Scene != null)
                            {
                                m_currentRound.Scene.RemoveChild(scene, ComponentRemoveMode.Deinitialize);
                            }
                        });
                    };

            if (finishContainer != null)
            {
                // The state name comes from the win or lose format, filled with finishStateIndex
                // or, when that is null, the round id. For example, index 2 fills the pattern with
                // 2.
                finishContainer.StateMachine.
                                SendEvent(new ParamEvent<string>(result.isWinning ? 
                                    string.Format(m_configReader.FinishSceneDescription.WinState, finishStateIndex ?? m_currentRound.RoundId) : 
                                    string.Format(m_configReader.FinishSceneDescription.LoseState, finishStateIndex ?? m_currentRound.RoundId)));
            }

            if (OnAfterAddFinishPopup != null)
            {
                OnAfterAddFinishPopup(this, scene);
            }

            // Set after OnAfterAddFinishPopup handlers run and before AddFinishPopup reads it for
            // the dim layer.
            scene.DrawOrder = int.MaxValue;
        }

        private void DimScene(GameComponent container, int drawOrder)
        {
            var fade = new FadeSceneObject(m_game, 0.5f);
            fade.DrawOrder = drawOrder;
            container.AddChild(fade);
        }

        public void Dispose()
        {
            // Cleanup happens only if ShowFinishScreen ran. Cancel and Wait make sure the worker
            // has stopped. Handle swallows cancellation exceptions and rethrows any other inner
            // exception.
            if (m_finishTask != null)
            {
                m_tokenSource.Cancel();
                try
                {
                    m_finishTask.Wait();
                }
                catch (AggregateException ex)
                {
                    ex.Handle(e => e is OperationCanceledException);
                }
                m_finishTask = null;

                m_tokenSource.Dispose();
                m_tokenSource = null;

                // Only a scene that was actually built is deinitialized.
                if(m_finishScene != null)
                {
                    m_finishScene.Deinitialize();
                }
            }
        }
    }
}
