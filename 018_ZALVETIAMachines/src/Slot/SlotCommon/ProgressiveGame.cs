/*
 * Pick-a-box bonus scene with a fade overlay and a message-driven executor. Create loads the scene
 * and shows the base win. It also wires the back button to OnEnded, wires boxes box0 to box{n-1}
 * to OnSelection, and sets up the executor from slot/progressiveExecutor.xml. Start and
 * ShowResults then send round messages to that executor, and Dispose releases the buttons,
 * executor, fade, events and scene.
 */
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Evtero;
using Evtero.Components;
using MinigameEngine.Core.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using Slots.Common.Machines;
using Slots.Common.Utils;
using ContentSystem.Scenes;
using Evtero.Ext.Scene;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    public class ProgressiveGame : IDisposable
    {
        public GameComponent Scene { get; set; }

        /// <summary>
        /// Both events start with empty handlers, so Invoke works without a null check; Dispose
        /// sets them to null.
        /// </summary>
        public event Action<int> OnSelection = a => { };
        public event Action OnEnded = () => { };

        private readonly List<GameComponent> _buttons = new List<GameComponent>();
        private GameComponent _totalWin;

        protected QueueExecuterMessager _queueExecuterMessager;
        private GameComponent _sceneFade;

        private double _baseWin;
        private readonly int _prizesQuantity;

        public ProgressiveGame(int prizesQuantity)
        {
            _prizesQuantity = prizesQuantity;
        }

        /// <summary>
        /// Must run before Start or ShowResults, which use the executor created here. back_btn and
        /// every box id must exist, since their lookups are used unchecked; totalwin is optional.
        /// </summary>
        public virtual void Create(IResourceFactory resourceFactory, string nameScene, double baseWin, SceneVersion version)
        {
            Scene = Shared.Utils.Load(resourceFactory, nameScene, version);
            // The fade type matches the scene version, with 0.8 in both cases.
            _sceneFade = version == SceneVersion.V2 ? (GameComponent) new FadeSceneObject(Scene.Game, 0.8f) : new FadeNode(Scene.Game, 0.8f);
            Scene.AddChild(_sceneFade);

            _totalWin = Scene.FindById<GameComponent>("totalwin");
            Scene.FindById<GameComponent>("back_btn").SubscribeOnClicked(() => { OnEnded.Invoke(); });
            _baseWin = baseWin;
            if (_totalWin != null) _totalWin.GetFormattedTextLine().Text = baseWin.ToString();
            for (var i = 0; i < _prizesQuantity; i++)
            {
                var btn = Scene.FindById<GameComponent>("box" + i);
                _buttons.Add(btn);
                // A click disables every box, so only one pick is reported, and sends the clicked
                // box's position in _buttons. With three boxes, clicking box2 reports 2.
                btn.SubscribeOnClicked(() =>
                    {
                        var selection = 0;
                        for (var j = 0; j < _buttons.Count; j++)
                        {
                            _buttons[j].SetIsTouchable(false);
                            if (_buttons[j].Equals(btn))
                            {
                                selection = j;
                            }
                        }

                        OnSelection.Invoke(selection);
                    }
                );
            }

            _queueExecuterMessager = new QueueExecuterMessager(resourceFactory, "slot/progressiveExecutor.xml", Scene);
        }

        /// <summary>
        /// Opens the game by sending an Any message that carries the base win.
        /// </summary>
        public virtual void Start()
        {
            var message = new RoundMessage(MinigameEngine.Infrastructure.Messaging.MessageResult.Win)
            {
                Name = "Any"
            };
            message.SetValue("baseWin", _baseWin);

            _queueExecuterMessager.Proceed(message, false);
        }

        /// <summary>
        /// Sends the reveal. With three infos and selection 1, ItemIndexes is 0,1,2, DimmedIndexes
        /// is 0,2 and MultiplierWin is the second multiplier. selection must be below the
        /// ScatterInfos count; a null response or a null list sends nothing.
        /// </summary>
        public virtual void ShowResults(ScatterResponse scatterResponse, int selection)
        {
            if (scatterResponse == null || scatterResponse.ScatterInfos == null)
            {
                return;
            }

            var message = new RoundMessage(MinigameEngine.Infrastructure.Messaging.MessageResult.Win)
            {
                Name = "Win"
            };

            var tableValues = scatterResponse.ScatterInfos;

            var multipliersWins = new List<double>();
            var itemIndexes = new List<int>();
            var dimmedIndexes = new List<int>();

            for (var i = 0; i < tableValues.Count; i++)
            {
                multipliersWins.Add(tableValues[i].ProgressiveMultiplier);
                if (i != selection)
                {
                    dimmedIndexes.Add(i);
                }

                itemIndexes.Add(i);
            }

            message.SetValue("SelectedIndex", selection);
            message.SetValue("ItemIndexes", itemIndexes);
            message.SetValue("DimmedIndexes", dimmedIndexes);
            message.SetValue("TotalWin", scatterResponse.ProgressivePrize);
            message.SetValue("MultiplierWin", multipliersWins[selection]);
            // AllValues carries every multiplier in the order the server listed them.
            message.AllValues = multipliersWins.Cast<object>();

            _queueExecuterMessager.Proceed(message, true);
        }

        public void Dispose()
        {
            if (_buttons != null)
            {
                _buttons.Clear();
            }

            if (_queueExecuterMessager != null)
            {
                _queueExecuterMessager.Destroy();
            }

            if (_sceneFade != null)
            {
                _sceneFade?.RemoveFromParentAndDispose();
                _sceneFade = null;
            }

            OnSelection = null;
            OnEnded = null;

            Scene?.Dispose();
        }
    }
}
