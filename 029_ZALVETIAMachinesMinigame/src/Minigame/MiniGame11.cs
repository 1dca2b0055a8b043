/*
 * Runs a pick-style bonus round with 15 hidden selections over five tables of three items each.
 * Each table is linked to an amount read from the start message, and each table's three items are
 * placed in a random order. When a server response or a restored value arrives, its amount selects
 * the matching table, and the next item in that table's order is revealed. The item flies from the
 * touched selection to its icon, and then the table and its found items advance together through
 * the single, pair and win states. On restore, showdowns for earlier picks are rebuilt in Create
 * and replayed in Start, with the controls disabled while they run.
 */
namespace ZALVETIA.Machines.Minigame.MiniGame
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ZALVETIA.Machines;
    using ZALVETIA.Machines.Minigame.MiniGame10.MiniGame;

    using Evtero;
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using Evtero.AudioPlayers;
    using Evtero.Components;
    using Evtero.Content;
    using Evtero.Scene;
    using Evtero.Scene.V2;
    using Evtero.Scene.V1.Widgets;
    using Evtero.Utils;

    using ReelsEngine.V2ToV3Migration;

    using Slots.Common;
    using Slots.Common.Screen;
    using Slots.Common.API.Model.Machine;
    using Slots.Common.Machines;
    using Slots.Common.Plugin;

    public class MiniGame11 : SmartMiniGamePlugin
    {
        private const int   ITEM_WIN_COUNT = 10;
        private const int   SELECTION_COUNT = 15;
        private const int   ITEMS_COUNT = 3;
        private const int   TABLES_COUNT = 5;
        private const string SELECTION_PATTERN = "num_{0}";
        private const string ITEM_PATTERN = "item{0}_{1}";
        private const string THING_PATTERN = "thing_anim_{0}";

        /// <summary>
        /// Indexed by table; each table has one entry here and one in m_jails.
        /// </summary>
        private readonly List<SelectedItem> m_tables = new List<SelectedItem>(TABLES_COUNT);
        private readonly List<SelectedItem> m_jails = new List<SelectedItem>(TABLES_COUNT);
        /// <summary>
        /// Filled in row-major order by BuildItemAnimations, so entry table * ITEMS_COUNT + item
        /// matches the same index in m_itemStatesMap, m_thingStates and m_tableSelectionMade.
        /// </summary>
        private readonly List<SelectedItem> m_itemAnimations = new List<SelectedItem>(ITEMS_COUNT);
        private readonly List<SelectedItem> m_thingAnimations = new List<SelectedItem>();
        private readonly List<SceneObject> m_thingObjects = new List<SceneObject>();
        private readonly List<string[]> m_itemStatesMap = new List<string[]>();
        private readonly List<AbstractIntervalAction> m_restoredActions = new List<AbstractIntervalAction>();
        /// <summary>
        /// Sized SELECTION_COUNT, which equals TABLES_COUNT * ITEMS_COUNT, so each item slot of
        /// each table has one counter.
        /// </summary>
        private readonly int[] m_tableSelectionMade = new int[SELECTION_COUNT];
        /// <summary>
        /// Number of picks made per table; it is incremented before use, so the first pick reads
        /// m_tableStates[1] ("single"), the second "pair" and the third "win".
        /// </summary>
        private readonly int[] m_tableAnimationIds = new int[TABLES_COUNT];
        private readonly int[] m_amounts = new int[TABLES_COUNT];
        private readonly int[,] m_items = new int[TABLES_COUNT, ITEMS_COUNT];
        private readonly int[] m_foundItemsCount = new int[TABLES_COUNT];

        /// <summary>
        /// Pool of ten item-win players, so that up to ten item-win sounds can overlap.
        /// </summary>
        protected List<StreamingPlayer> m_itemWinSounds = new List<StreamingPlayer>(ITEM_WIN_COUNT);

        private string[] m_tableStates = { "simple", "single", "pair", "win" };
        /// <summary>
        /// Не изменять порядок строк
        /// </summary>
        private string[] m_itemStates = { "icon", "single", "pair", "win" };
        /// <summary>
        /// Only the first fifteen names are read, by item index 0 to 14.
        /// </summary>
        private string[] m_thingStates = { "glass", "earnings", "lipstick", "glasses", "comb", "smartphone", "pen", "card", "fingerprint", "pipe", "drugs", "footprint", "camera", "purse", "pin", "thing_anim" };

        public MiniGame11(IGameService gameService, MinigameStartParams startParams, IDispatcher dispatcher, SlotsGame game, IContentManager commonContentManager)
            : base(1, 11, gameService, startParams, dispatcher, game, commonContentManager)
        {
        }

        public override void Create()
        {
            base.Create();

            // RESTORE_ICONS must hold at least TABLES_COUNT amounts, one per table, in table
            // order.
            var icons = _bonusStartGameMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
            var restoredAmounts = _bonusStartGameMessage.values;

            for (int selectionItem = 0; selectionItem < SELECTION_COUNT; selectionItem++)
            {
                var states = new[] { string.Format(THING_PATTERN, selectionItem) };
                var selected = _mainScene.FindById<SceneObject>(string.Format(THING_PATTERN, selectionItem));
                selected.Visible = false;
                // Raises the thing objects above the rest of the scene, so they stay visible while
                // they fly to the tables.
                selected.DrawOrder = 1000;
                m_thingAnimations.Add(new SelectedItem(ref _mainScene, states, THING_PATTERN, selectionItem));
                m_thingObjects.Add(selected);
            }


            for (int row = 0; row < TABLES_COUNT; row++)
            {
                m_amounts[row] = icons[row];

                var table = new SelectedItem(ref _mainScene, m_tableStates, "table_{0}", row);
                table.SetItemText(ref _mainScene, row, m_amounts[row]);
                
                m_tables.Add(table);
                m_jails.Add(new SelectedItem(ref _mainScene, "toJail", "toJail_{0}", row));

                for (int col = 0; col < ITEMS_COUNT; col++)
                {
                    // Starts with the identity order 0, 1, 2 before the swaps below.
                    m_items[row, col] = col;

                    BuildItemAnimations(row, col);
                }
                
                // Makes three random swaps, where either index may repeat or coincide. The
                // resulting order is what PickItem walks, so it decides which item each successive
                // pick on this table reveals.
                for (int exchange = 0; exchange < ITEMS_COUNT; exchange++)
                {
                    var indexA = StaticRandom.Instance.Next(ITEMS_COUNT);
                    var indexB = StaticRandom.Instance.Next(ITEMS_COUNT);

                    var temp = m_items[row, indexA];
                    m_items[row, indexA] = m_items[row, indexB];
                    m_items[row, indexB] = temp;
                }
            }

            // Rebuilds earlier picks in order, so counters and table states end where the
            // interrupted round left them. Entry i of icons gives the selection and entry i of
            // values gives the amount.
            if (_startParams.IsRestored && _bonusStartGameMessage.icons != null)
            {
                for (int index = 0; index < _bonusStartGameMessage.icons.Count; index++)
                {
                    var selection = (int)_bonusStartGameMessage.icons[index];
                    var value = restoredAmounts[index];

                    var action = this.BuildShowdownAction(value, selection);
                    this.m_restoredActions.Add(action);
                }
            }

            // Each player is created up front from the round's sound path, which is why Destroy
            // must dispose of them.
            for (int index = 0; index < ITEM_WIN_COUNT; index++)
            {
                var streamingPlayer = _soundManager.CreateStreamedSound(GetSoundPath("item_win"));
                m_itemWinSounds.Add(streamingPlayer);
            }
        }

        protected override void OnStartBtnPressed()
        {
            base.OnStartBtnPressed();
            _soundManager.Stop("bg_music");
            _soundManager.Play("start_bonus_song", true, false);
        }

        public override void Start()
        {
            // The restored showdowns run as one sequence before the normal start, with input
            // disabled from its beginning until it is done.
            if (this._startParams.IsRestored && this.m_restoredActions.Count > 0)
            {
                var action = new SequenceInterval(this.m_restoredActions);
                action.Beginning += () => this.EnableControls(false);
                action.Done += () => this.EnableControls(true);

                this.AddActivator(new ActionActivator(this._game.FramePulse, action), true);
            }

            base.Start();
        }

        /// <summary>
        /// Re-enables the button the player touched locally and disables the one the server
        /// confirmed; nothing changes when they match or when the scene is not built.
        /// </summary>
        protected override void RollbackSelectionChanges(int userSelection, int localSelection)
        {
            if (userSelection == localSelection)
            {
                return;
            }

            if (_mainScene == null)
            {
               return; 
            }

            var prevButton = _mainScene.FindById<StackedButton>(GetButton(localSelection));
            var currentButton = _mainScene.FindById<StackedButton>(GetButton(userSelection));

            prevButton.IsTouchable = true;
            currentButton.IsTouchable = false;
        }

        protected override void HandleRestore(BonusLevelResponse bonusStartGameMessage)
        {
            _totalWin2 = bonusStartGameMessage.amount;
        }

        /// <summary>
        /// Turns an amount into a reveal. The amount finds its table, PickItem supplies the next
        /// item, and the counters are updated before any animation is built, so the chosen states
        /// include this pick. For example, a second pick on table 2 makes the table id 2, and every
        /// found item in slots 6 to 8 plays its "_pair" state. A table supports at most three
        /// picks, the size of its item order.
        /// </summary>
        private AbstractIntervalAction BuildShowdownAction(int value, int localSelection)
        {
            var tableIndex = this.GetTable(value);
            var item = this.PickItem(tableIndex);
            var index = tableIndex * ITEMS_COUNT + item;
            var start = tableIndex * ITEMS_COUNT;
            var end = start + ITEMS_COUNT;

            var subActions = new List<AbstractIntervalAction>();

            this.m_tableSelectionMade[index]++;
            this.m_tableAnimationIds[tableIndex]++;
            
            // Restarts the animation of every item already found on this table, so all of them
            // move together to the table's new state.
            for (int areaIndex = start; areaIndex < end; areaIndex++)
            {
                if (this.m_tableSelectionMade[areaIndex] > 0)
                {
                    var oldAction = new SequenceInterval(this.m_itemAnimations[areaIndex].GetAnimation(this.m_itemStatesMap[areaIndex][this.m_tableAnimationIds[tableIndex]]));
                    subActions.Add(oldAction);
                }
            }

            var iconObject = this.Scene.FindById<SceneObject>(string.Format(ITEM_PATTERN, tableIndex, item));
            // Sets the position here as well as at Beginning, because BuildFlyingAnimation reads
            // the start point when it is built.
            this.m_thingObjects[index].TransformModel.Position = this._selectionControls[localSelection].TransformModel.Position;

            // The jail animation plays only for the pick that ends the minigame.
            var jailAction = this.m_isMinigameFinished ? this.m_jails[tableIndex].GetAnimation("toJail") : new EmptyIntervalAction(0);
            var thingAction = new SequenceInterval(this.m_thingAnimations[index].GetAnimation(string.Format(THING_PATTERN, index)));
            var tableAction = new SequenceInterval(this.m_tables[tableIndex].GetAnimation(this.m_tableStates[this.m_tableAnimationIds[tableIndex]]));
            
            var flying = this.BuildFlyingAnimation(this.m_thingObjects[index], iconObject);
            flying.Done += () => this.m_thingObjects[index].Visible = false;

            var delayAction = new EmptyIntervalAction(200);
            // Order of play: the thing animation, a pause of 200, the flight to the icon, and then
            // the table, item and jail animations together.
            var action = new SequenceInterval(thingAction, delayAction, flying, new ParallelInterval(tableAction, new ParallelInterval(subActions), jailAction));

            if (this.m_isMinigameFinished)
            {
                action.Beginning += () => this._soundManager.Play("final_item_win", false, false);
            }
            else
            {
                // The player is taken when the action is built, not when it starts, so an action
                // still queued may find it playing or disposed; hence the check below.
                var itemWinSound = this.GetItemWinSound();
                action.Beginning += () =>
                {
                    if (itemWinSound != null && !itemWinSound.IsDisposed)
                    {
                        itemWinSound.Play();
                    }
                };
            }
            
            // Moves the thing object onto the touched selection, hides that selection and shows
            // the thing as the sequence starts.
            action.Beginning += () =>
            {
                this.m_thingObjects[index].TransformModel.Position = this._selectionControls[localSelection].TransformModel.Position;
                this._selectionControls[localSelection].Visible = false;
                this.m_thingObjects[index].Visible = true;
            };

            return action;
        }

        /// <summary>
        /// Returns the first stopped player in the pool, or null when all ten are busy or the
        /// minigame is disposed; callers then play no sound.
        /// </summary>
        private StreamingPlayer GetItemWinSound()
        {
            if (this.IsDisposed)
            {
                return null;
            }

            foreach (var player in this.m_itemWinSounds)
            {
                if (player != null && player.State == PlayerState.Stopped)
                {
                    return player;
                }
            }

            return null;
        }

        private string GetSoundPath(string name)
        {
            return this.GetRoundPath() + name + ".ogg";
        }

        /// <summary>
        /// For the final pick the amount comes from response.icons at the chosen selection; for
        /// other picks it comes from response.amount. Only the final pick calls Finish, passing
        /// 2000, once its animation is done.
        /// </summary>
        protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
        {
            int value = this.m_isMinigameFinished ? (int)response.icons[localSelection] : (int)response.amount;
            
            var action = this.BuildShowdownAction(value, localSelection);
            if (this.m_isMinigameFinished)
            {
                action.Done += () => Finish(new FinishResult(response.totalWin, (double) response.totalbet, false, true), 2000);
            }

            this.AddActivator(new ActionActivator(this._game.FramePulse, action), true);
        }

        /// <summary>
        /// Moves the object to the target position and shrinks it from full scale to half over 300.
        /// Both use the square root of progress, so motion is fastest at the start: at a quarter of
        /// the time, half the distance is covered.
        /// </summary>
        private AbstractIntervalAction BuildFlyingAnimation(SceneObject from, SceneObject to)
        {
            var movementAction = new InterpolateIntervalAction<Vector2D>()
                          .WithParameters(300, from.TransformModel.Position, to.TransformModel.Position,
                                          Vector2D.LinearInterpolation);

            var scaleAction = new InterpolateIntervalAction<float>()
                          .WithParameters(300, 1, 0.5F, MathHelper.LinearInterpolation);

            movementAction.ValueChange += v => from.TransformModel.Position = v;
            movementAction.TimeFunction = p1 => (float)Math.Sqrt(p1);
            
            scaleAction.ValueChange += v => from.TransformModel.Scale = new Vector2D(v, v);
            scaleAction.TimeFunction = p1 => (float)Math.Sqrt(p1);

            return new ParallelInterval(movementAction, scaleAction);
        }

        /// <summary>
        /// Builds the state names for one item from its thing name and each item state. For
        /// example, pack 1, item 2 gives index 5, and the names "smartphone_icon" through
        /// "smartphone_win".
        /// </summary>
        private void BuildItemAnimations(int pack, int item)
        {
            var states = new string[m_tableStates.Length];
            var path = string.Format(ITEM_PATTERN, pack, item);

            var index = pack * ITEMS_COUNT + item;

            for (int build = 0; build < states.Length; build++)
            {
                states[build] = m_thingStates[index] + "_" + m_itemStates[build];
            }

            m_itemAnimations.Add(new SelectedItem(ref _mainScene, states, path, 0));
            m_itemStatesMap.Add(states);
        }

        protected override SceneObject CenterScene(SceneObject scene)
        {
            var result = base.CenterScene(scene);
            return result;
        }

        protected override SceneObject BuildMainScene()
        {
            var result = base.BuildMainScene();
            return result;
        }

        public override void Destroy()
        {
            // Disposes every pooled player before the base teardown; a disposed player is then
            // skipped by the check in BuildShowdownAction.
            foreach (var player in m_itemWinSounds)
            {
                player.Dispose();
            }

            m_itemWinSounds.Clear();

            base.Destroy();
        }

        /// <summary>
        /// Returns the next item from the table's shuffled order and advances that table's cursor;
        /// after three picks on one table the cursor passes the end of its row.
        /// </summary>
        private int PickItem(int pack)
        {
            var index = m_items[pack, m_foundItemsCount[pack]];
            m_foundItemsCount[pack]++;
            return index;
        }

        /// <summary>
        /// Linear search that returns the first table whose amount equals the value, or -1 if none
        /// does; duplicate amounts always map to the lowest table.
        /// </summary>
        private int GetTable(int value)
        {
            for (int index = 0; index < this.m_amounts.Length; index++)
            {
                if (this.m_amounts[index] == value)
                {
                    return index;
                }
            }

            return -1;
        }

        /// <summary>
        /// Uses the same win folder for every round and outcome.
        /// </summary>
        protected override string GetFinishPath(int forRound, bool isWinning)
        {
            return GetRoundPath() + "win/";
        }

        /// <summary>
        /// Every round offers all fifteen selections, named by SELECTION_PATTERN.
        /// </summary>
        protected override int GetSelectionsAvailable(int forRound)
        {
            return SELECTION_COUNT;
        }

        protected override string GetSelectionsPattern(int forRound)
        {
            return SELECTION_PATTERN;
        }

        private string GetButton(int index)
        {
            return string.Format(SELECTION_PATTERN, index);
        }
    }
}
