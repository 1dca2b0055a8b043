/*
 * Runs a cup-picking bonus round. Create builds the round scene and reads the plugin
 * configuration. For a fresh round it also builds one ThimbleSelectedItem per cup and colours each
 * cup. Start either replays a restored round or plays the roll animation and then the button
 * animation. A cup tap disables that cup and raises ItemSelected. ShowResult then reveals the
 * amount and plays pick, shine and pair or win animations. The shared m_activator drives colour,
 * roll and button animations. Each result animation gets its own ActionActivator kept in
 * activators. The expected call order is Create, Start, ShowResult per pick, then Destroy.
 */
using ZALVETIA.Machines.Minigame.MiniGame9.MiniGame;
using ZALVETIA.Machines.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Events;
using Evtero.Resource.Scene.V1;
using Evtero.Scene.V1;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Scene.V1.Widgets;
using Evtero.Scene.V2;
using Evtero.Storage;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace ZALVETIA.Machines.Minigame.MiniGame9.MiniGame
{
    public class ThimbleGame : ISubGame9
    {
        private PluginConfiguration m_configuration;

        /// <summary>
        /// One entry per cup, in cup order, so a selection index from ItemSelected or ShowResult
        /// indexes straight into this list.
        /// </summary>
        private List<ThimbleSelectedItem> selectedItems = new List<ThimbleSelectedItem>();
        /// <summary>
        /// Keeps a reference to each per-result activator created by ShowResult and RestoreResults;
        /// Destroy only clears it.
        /// </summary>
        private List<ActionActivator> activators = new List<ActionActivator>();

        private int userRoundSelection;
        /// <summary>
        /// Divisor for every amount shown on a cup; integer division, so zero makes ShowResult and
        /// RestoreResults throw.
        /// </summary>
        private int m_coefficent;

        public int SelectableItemsCount
        {
            get
            {
                // Parsed on every read, so a missing or non-numeric config value throws each time
                // the cup count is used.
                return int.Parse(m_configuration.GetValue(ConfigurationSectionType.ThimbleGameValues, "bonusItemsCount"));
            }
        }

        /// <summary>
        /// Filled by ContentPath with userRoundSelection, which is one-based.
        /// </summary>
        private const string SelectionPathFormat = "bonus/round{0}/";

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public event EventHandler AnimationFinished;
        public event EventHandler AnimationTransition;

        private ISoundManager soundManager;

        private SceneObject m_scene;

        /// <summary>
        /// Non-null only between Create of a restored round and the end of RestoreResults;
        /// ShowResult also uses it as a flag.
        /// </summary>
        private BonusLevelResponse m_restoreResponse;

        public ThimbleGame(int localSelection)
        {
            // Stored one-based: a localSelection of 1 makes ContentPath return "bonus/round2/".
            this.userRoundSelection = localSelection + 1;
        }

        /// <summary>
        /// Shared by SetColor, RollingCups and ButtonState; each assigns a new Action and restarts
        /// it, so later calls replace earlier animations on this activator.
        /// </summary>
        private ActionActivator m_activator;

        private IContentManager m_contentManager;

        public SceneObject Scene
        {
            get
            {
                return m_scene;
            }
        }

        public void Create(SlotsGame game, IContentManager contentManager, BonusLevelResponse response, MinigameStartParams startParams, int coefficent)
        {
            // The scene path is fixed to round2 whatever the localSelection was; the cup lookups
            // in ThimbleSelectedItem use the same prefix.
            SceneResource res = contentManager.Load<SceneResource>("bonus/round2/scene.object");
            SceneBuilder builder = new SceneBuilder();

            soundManager = null;
            soundManager = BaseSoundManager.Manager(game, StateType.None, new PackageInfo("game9_common.zip", "bonus/round2"));
            this.m_contentManager = contentManager;

            // The configuration is read while the package storage is open; the using block
            // disposes the storage once PluginConfiguration is built.
            using (DisposableValueSource<IStorage> storage = Shared.Utils.GetPackageStorage(game.Platform, "game9_common.zip"))
            {
                m_configuration = new PluginConfiguration(storage.Value);
            }
            m_scene = builder.BuildScene(game, contentManager, res);
            m_activator = new ActionActivator(game.FramePulse);
            m_coefficent = coefficent;
            // A fresh round builds and colours the cups now; a restored round only keeps the
            // response, and Start builds the cups from it in RestoreResults.
            if (!startParams.IsRestored)
            {
                SetColorThimble(response);
            }
            else
            {
                m_restoreResponse = response;
            }
        }

        /// <summary>
        /// Builds every cup with a tap handler and colours it from response.values by cycling: with
        /// 3 cups and values {10, 20}, cups get 10, 20, 10. An empty values list throws, since % by
        /// zero throws.
        /// </summary>
        private void SetColorThimble(BonusLevelResponse response)
        {
            for (int i = 0; i < SelectableItemsCount; i++)
            {
                ThimbleSelectedItem item = new ThimbleSelectedItem(m_configuration, Scene, i, response.values);
                // Copies the loop index so each lambda reports its own cup rather than the final
                // i.
                int j = i;

                // The tapped cup disables itself at once, so a double tap raises ItemSelected only
                // once for that cup.
                item.Button.TouchEvent += (a, e) =>
                 {
                     a.IsTouchable = false;
                     if (ItemSelected != null)
                     {
                         ItemSelected(this, new ItemSelectedEventArgs(j));
                     }
                 };

                // Cups stay untouchable until Start calls UpdateTouchables.
                item.Button.IsTouchable = false;

                selectedItems.Add(item);

                // The value passed must be one of the values given to the constructor, because
                // SetColor looks it up in colorsMap.
                item.SetColor(response.values[i % response.values.Count], m_activator);
            }
        }

        /// <summary>
        /// Create must have run first; a restored round replays past picks instead of raising
        /// AnimationTransition and rolling.
        /// </summary>
        public void Start()
        {
            if (m_restoreResponse != null)
            {
                RestoreResults();
            }
            else
            {
                // Invoked without a null check, so this path needs a subscriber.
                AnimationTransition(this, EventArgs.Empty);
                RollingCups();
            }
            soundManager.Play("bg_music", true);

            // This runs after the build, so it enables every cup the restore replay left
            // active.
            UpdateTouchables(true);
        }

        /// <summary>
        /// Merges every cup's "roll" action into one parallel run on m_activator; when it is done,
        /// StartAnimationCompleted moves on to the button animation.
        /// </summary>
        private void RollingCups()
        {
            List<ParallelInterval> startRoll = new List<ParallelInterval>();

            foreach (ThimbleSelectedItem item in selectedItems)
            {
                startRoll.Add((ParallelInterval)item["roll"]);
            }

            AbstractIntervalAction[] actions = startRoll.ToArray();
            ParallelInterval p = new ParallelInterval(actions);
            m_activator.Action = p;
            // Subscribed after the Action is assigned but before Start, so the Done handler is in
            // place before the animation runs.
            p.Done += StartAnimationCompleted;
            m_activator.Start();
        }

        /// <summary>
        /// Still reads m_activator.Action as the roll interval, because ButtonState only replaces
        /// it afterwards; unsubscribing first keeps a later Done from re-entering.
        /// </summary>
        private void StartAnimationCompleted()
        {
            m_activator.Action.Done -= StartAnimationCompleted;
            ButtonState();
        }

        /// <summary>
        /// Plays every cup's "button" action together and resets each cup's Value to 0. A
        /// ShowResult match count then includes only cups revealed since the reset. With
        /// isSetColor, each cup is re-coloured from m_restoreResponse, which must still be set, as
        /// RestoreResults ensures.
        /// </summary>
        private void ButtonState(bool isSetColor = false)
        {
            ParallelInterval p = new ParallelInterval(
                   selectedItems.Select(s => s["button"]).Cast<AbstractIntervalAction>().ToList());

            m_activator.Action = p;
            p.Done += SwitchButtonState;
            m_activator.Start();

            int i = 0;

            foreach (ThimbleSelectedItem item in selectedItems)
            {
                // Runs before the optional SetColor, which sets Value again, so only the restore
                // path keeps non-zero values here.
                item.Value = 0;
                if (isSetColor)
                {
                    item.SetColor(m_restoreResponse.values[i % m_restoreResponse.values.Count], m_activator);
                    i++;
                }
            }
        }

        /// <summary>
        /// Only detaches itself so the finished interval holds no handler.
        /// </summary>
        private void SwitchButtonState()
        {
            m_activator.Action.Done -= SwitchButtonState;
        }

        public string ContentPath
        {
            get
            {
                return string.Format(SelectionPathFormat, userRoundSelection);
            }
        }

        public ISoundManager Manager
        {
            get
            {
                return soundManager;
            }
        }

        /// <summary>
        /// Shows the amount on the picked cup and plays its reveal. If cups now share that amount,
        /// it also plays "bonus/round2/pair" for two or "win" for three.
        /// </summary>
        public void ShowResult(BonusLevelResponse response, int localSelection)
        {
            // A pending restore response means this result was already replayed; the call only
            // clears the flag and shows nothing.
            if (m_restoreResponse != null)
            {
                m_restoreResponse = null;
                return;
            }

            // Truncates the response amount; SetColor then needs this exact int to be a key in the
            // picked cup's colorsMap.
            int amount = (int)response.amount;

            foreach (var text in selectedItems[localSelection].TextSceneObjects)
            {
                // Integer division before formatting: amount 1550 with coefficient 100 shows 15.
                text.TextRenderer.Text = Machines.StringFormater.StringSeparatedByCommaFromNumber((int)(amount / m_coefficent));
            }

            selectedItems[localSelection].SetColor(amount, m_activator);

            List<AbstractIntervalAction> processIntervalActions = new List<AbstractIntervalAction>();

            // Lazy query, so Count and the Select calls below re-run the filter against the
            // current Value of every cup.
            IEnumerable<ThimbleSelectedItem> list = selectedItems.Where(s => s.Value == amount);

            // Other counts add no actions, so the second ParallelInterval in the sequence is
            // empty.
            switch (list.Count())
            {
                case 2:
                    processIntervalActions.AddRange(list.Select(thimbleSelectedItem => thimbleSelectedItem["bonus/round2/pair"]).Cast<AbstractIntervalAction>());
                    break;
                case 3:
                    processIntervalActions.AddRange(list.Select(thimbleSelectedItem => thimbleSelectedItem["win"]).Cast<AbstractIntervalAction>());
                    break;
            }

            // Pick and shine on the chosen cup play first; the pair or win actions of all matching
            // cups play after them.
            SequenceInterval ss = new SequenceInterval(
                  new ParallelInterval(
                  selectedItems[localSelection]["pick"],
                  selectedItems[localSelection]["animshine"]),
                  new ParallelInterval(processIntervalActions));

            // Uses a separate activator so the reveal is not replaced by the colour animation that
            // SetColor just started on m_activator.
            ActionActivator a = new ActionActivator(m_scene.Game.FramePulse)
            {
                Action = ss
            };

            // Compared case-insensitively. A closed round disables and raises every cup, plays
            // end_win when the sequence begins and raises AnimationFinished when it ends.
            if (response.bonusState != null && response.bonusState.ToUpperInvariant().Equals("CLOSED"))
            {
                foreach (ThimbleSelectedItem item in selectedItems)
                {
                    item.Button.IsTouchable = false;
                    item.Button.Down = false;
                }

                if (AnimationFinished != null)
                {
                    a.Action.Done += () => { AnimationFinished(this, EventArgs.Empty); };
                }

                a.Action.Beginning += () => { soundManager.Play("end_win", false); };
            }
            else
            {
                a.Action.Beginning += () => { soundManager.Play("item_win", false); };
            }

            // Keeps the activator referenced while its sequence plays.
            activators.Add(a);

            a.Start();
        }

        /// <summary>
        /// Re-enables the locally picked cup and disables the user's cup when the two indexes
        /// differ; equal indexes change nothing.
        /// </summary>
        public void RollbackSelectionChanges(int userSelection, int localSelection)
        {
            if (userSelection != localSelection)
            {
                selectedItems[userSelection].Button.IsTouchable = false;
                selectedItems[localSelection].Button.IsTouchable = true;
            }
        }

        /// <summary>
        /// A cup becomes touchable only if the flag is set and its button is still Active, so cups
        /// already picked stay untouchable.
        /// </summary>
        private void UpdateTouchables(bool isTouchable)
        {
            foreach (StackedButton button in selectedItems.Select(s => s.Button))
            {
                button.IsTouchable = isTouchable && button.Active;
            }
        }

        /// <summary>
        /// Wraps one cup: its button, its texts and its named animations grouped by key. It also
        /// maps each response value to a colour key.
        /// </summary>
        private class ThimbleSelectedItem : IDisposable
        {
            /// <summary>
            /// Records the value and plays the colour animation mapped to it. A value missing from
            /// colorsMap throws KeyNotFoundException, as does a colour key with no matching action.
            /// </summary>
            public void SetColor(int value, ActionActivator activator)
            {
                Value = value;
                activator.Action = this[colorsMap[value]];
                activator.Start();
            }

            /// <summary>
            /// Throws KeyNotFoundException for a key that no child of the cup declared, for example
            /// a cup without "animshine".
            /// </summary>
            public ParallelInterval this[string actionKey]
            {
                get
                {
                    return actions[actionKey];
                }
            }

            public int Value { get; set; }

            /// <summary>
            /// Keyed by double, while callers pass int values, which convert implicitly.
            /// </summary>
            private Dictionary<double, string> colorsMap = new Dictionary<double, string>();
            private readonly Dictionary<string, ParallelInterval> actions = new Dictionary<string, ParallelInterval>();
            private readonly List<BitmapTextSceneObject> texts = new List<BitmapTextSceneObject>();

            /// <summary>
            /// Finds the cup scene "bonus/round2/cupN", where N is itemIndex + 1. It maps the k-th
            /// value to the k-th BonusConfiguration key, which needs at least as many keys as
            /// values. Values must be distinct, because Dictionary.Add throws on a repeated key.
            /// </summary>
            public ThimbleSelectedItem(PluginConfiguration config, SceneObject scene, int itemIndex, IEnumerable<int> values)
            {
                int i = itemIndex + 1;
                SceneObject cupScene = scene.FindById<SceneObject>("bonus/round2/cup" + i);

                // First throws if the cup has no StackedButton.
                Button = cupScene.FindByType<StackedButton>().First();

                var v = cupScene.FindByType<SceneObject>();

                Dictionary<string, List<AbstractIntervalAction>> parsedActions
                    = new Dictionary<string, List<AbstractIntervalAction>>();

                var configKeys = config.BonusConfiguration.Keys.ToList();
                if (values != null)
                {
                    int k = 0;
                    foreach (int value in values)
                    {
                        colorsMap.Add(value, configKeys[k]);
                        k++;
                    }
                }

                // Actions with the same key on different child objects are collected into one
                // list. Keys not listed in this chain are ignored.
                foreach (SceneObject item in v)
                {
                    var en = item.Actions.GetEnumerator();

                    while (en.MoveNext())
                    {
                        if (en.Current.Key.Equals("roll"))
                        {
                            AddAction(parsedActions, en);
                        }
                        else if (en.Current.Key.Equals("pick"))
                        {
                            AddAction(parsedActions, en);
                        }
                        else if (en.Current.Key.Equals("button"))
                        {
                            AddAction(parsedActions, en);
                        }
                        else if (en.Current.Key.Equals("win"))
                        {
                            AddAction(parsedActions, en);
                        }
                        else if (en.Current.Key.Equals("bonus/round2/results_pair_dimmed"))
                        {
                            AddAction(parsedActions, en);
                        }
                        else if (en.Current.Key.Equals("bonus/round2/result_dimmed"))
                        {
                            AddAction(parsedActions, en);
                        }
                        else if (en.Current.Key.Equals("bonus/round2/end_game"))
                        {
                            AddAction(parsedActions, en);
                        }
                        else if (en.Current.Key.Equals("bonus/round2/pair"))
                        {
                            AddAction(parsedActions, en);
                        }
                        else if (en.Current.Key.Equals("blue"))
                        {
                            AddAction(parsedActions, en);
                        }
                        else if (en.Current.Key.Equals("pink"))
                        {
                            AddAction(parsedActions, en);
                        }
                        else if (en.Current.Key.Equals("cian"))
                        {
                            AddAction(parsedActions, en);
                        }
                        else if (en.Current.Key.Equals("yellow"))
                        {
                            AddAction(parsedActions, en);
                        }
                        else if (en.Current.Key.Equals("green"))
                        {
                            AddAction(parsedActions, en);
                        }
                        else if (en.Current.Key.Equals("red"))
                        {
                            AddAction(parsedActions, en);
                        }
                        else if (en.Current.Key.Equals("animshine"))
                        {
                            AddAction(parsedActions, en);
                        }
                    }
                }

                // Each key becomes one ParallelInterval, so all children's actions with that name
                // play together.
                foreach (KeyValuePair<string, List<AbstractIntervalAction>> action in parsedActions)
                {
                    actions.Add(action.Key, new ParallelInterval(action.Value));
                }
                texts.AddRange(cupScene.FindByType<BitmapTextSceneObject>());
            }

            /// <summary>
            /// Appends the current action to the list for its key, creating the list on first use.
            /// The cast throws InvalidCastException for an action that is not an interval action.
            /// </summary>
            private static void AddAction(Dictionary<string, List<AbstractIntervalAction>> parsedActions, Dictionary<string, Evtero.Actions.AbstractAction>.Enumerator en)
            {
                List<AbstractIntervalAction> list;

                if (!parsedActions.TryGetValue(en.Current.Key, out list))
                {
                    list = new List<AbstractIntervalAction>();
                    parsedActions.Add(en.Current.Key, list);
                }

                list.Add((AbstractIntervalAction)en.Current.Value);
            }

            public StackedButton Button { get; private set; }

            public IEnumerable<BitmapTextSceneObject> TextSceneObjects { get { return texts; } }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Rebuilds the cups from the stored response. With icons, each past pick is replayed in
        /// order, and the still-active cups then play their button action. Without icons, it
        /// behaves like a fresh start with colours taken from the response.
        /// </summary>
        private void RestoreResults()
        {
            List<long> icons = m_restoreResponse.icons;

            // Colour mapping prefers the RESTORE_ICONS list and falls back to values; the shown
            // amounts below always come from values.
            List<int> values = m_restoreResponse.GetAdditionalValueList<int>("RESTORE_ICONS") ?? m_restoreResponse.values;

            for (int i = 0; i < SelectableItemsCount; i++)
            {
                ThimbleSelectedItem item = new ThimbleSelectedItem(m_configuration, Scene, i, values);
                int j = i;

                item.Button.TouchEvent += (a, e) =>
                {
                    a.IsTouchable = false;
                    if (ItemSelected != null)
                    {
                        ItemSelected(this, new ItemSelectedEventArgs(j));
                        item.Button.Active = false;
                    }
                };

                item.Button.IsTouchable = false;

                selectedItems.Add(item);
            }

            if (icons != null)
            {
                List<AbstractIntervalAction> list = new List<AbstractIntervalAction>();

                foreach (long index in icons)
                {
                    int iconIndex = (int)index;
                    // The icon's position in icons selects its amount: with icons {2, 0} and
                    // values {30, 10}, cup 2 shows 30 and cup 0 shows 10. A repeated index reads
                    // the first match's amount.
                    int amount = m_restoreResponse.values[icons.IndexOf(index)];

                    foreach (var text in selectedItems[iconIndex].TextSceneObjects)
                    {
                        text.TextRenderer.Text = Machines.StringFormater.StringSeparatedByCommaFromNumber((int)(amount / m_coefficent));
                    }

                    foreach (var text in selectedItems[iconIndex].TextSceneObjects)
                    {
                        text.TextRenderer.Text = Machines.StringFormater.StringSeparatedByCommaFromNumber((int)(amount / m_coefficent));
                    }

                    // Cups not yet replayed keep Value 0 from construction, so the match count
                    // below only sees cups revealed so far in this loop.
                    selectedItems[iconIndex].SetColor(amount, m_activator);

                    List<AbstractIntervalAction> processIntervalActions = new List<AbstractIntervalAction>();

                    IEnumerable<ThimbleSelectedItem> items = selectedItems.Where(s => s.Value == amount);

                    switch (items.Count())
                    {
                        case 2:
                            processIntervalActions.AddRange(items.Select(thimbleSelectedItem => thimbleSelectedItem["bonus/round2/pair"]).Cast<AbstractIntervalAction>());
                            break;
                        case 3:
                            processIntervalActions.AddRange(items.Select(thimbleSelectedItem => thimbleSelectedItem["win"]).Cast<AbstractIntervalAction>());
                            break;
                    }

                    SequenceInterval ss = new SequenceInterval(
                          new ParallelInterval(
                          selectedItems[iconIndex]["pick"],
                          selectedItems[iconIndex]["animshine"]),
                          new ParallelInterval(processIntervalActions));

                    // Each replayed pick plays item_win when its own sequence begins, not when the
                    // whole list starts.
                    ss.Beginning += () => { soundManager.Play("item_win", false); };

                    list.Add(ss);

                    // Marks the cup as already picked, so UpdateTouchables and the Done handler
                    // below skip it.
                    selectedItems[iconIndex].Button.Active = false;
                }

                // Replays the picks one after another rather than all at once.
                SequenceInterval ssss = new SequenceInterval(list);

                // After the replay, only cups never picked run their button action and get Value
                // reset to 0.
                ssss.Done += () =>
                {
                    List<AbstractIntervalAction> buttonActions = new List<AbstractIntervalAction>();
                    foreach (ThimbleSelectedItem item in selectedItems)
                    {
                        if (item.Button.Active)
                        {
                            ParallelInterval selectParallelInterval = item["button"];

                            buttonActions.Add(selectParallelInterval);

                            item.Value = 0;
                        }
                    }

                    ParallelInterval p = new ParallelInterval(buttonActions);
                    m_activator.Action = p;
                    p.Done += SwitchButtonState;
                    m_activator.Start();
                };

                ActionActivator a = new ActionActivator(m_scene.Game.FramePulse)
                {
                    Action = ssss
                };

                activators.Add(a);

                a.Start();
            }
            else
            {
                // Must run before m_restoreResponse is cleared, since it re-colours the cups from
                // that response.
                ButtonState(true);
                RollingCups();
            }

            // Cleared so a later ShowResult treats its response as a new pick.
            m_restoreResponse = null;
        }

        /// <summary>
        /// Builds a new scene from "bonus/lose" on each call and hands it to the caller; it is not
        /// added to this game's own scene.
        /// </summary>
        public SceneObject GetWinningPopup()
        {
            SceneBuilder builder = new SceneBuilder();
            Game game = m_scene.Game;
            IContentManager content = m_contentManager;

            SceneResource res = content.Load<SceneResource>("bonus/lose/scene.object");
            return builder.BuildScene(game, content, res);
        }

        /// <summary>
        /// Stops the shared activator, stops and disposes the sound manager and disposes every cup.
        /// It then disposes the scene. selectedItems and m_scene become null, so no other member
        /// can be used afterwards.
        /// </summary>
        public void Destroy()
        {
            if (m_activator != null)
            {
                m_activator.Stop();
            }

            if (soundManager != null)
            {
                soundManager.Stop("bg_music");
                soundManager.Dispose();
                soundManager = null;
            }

            if (selectedItems != null)
            {
                foreach (ThimbleSelectedItem s in selectedItems)
                {
                    s.Dispose();
                }
                selectedItems.Clear();
                selectedItems = null;
            }

            if (activators != null)
            {
                activators.Clear();
            }

            // Needs Create to have run; m_scene is not null-checked here.
            m_scene.Dispose();

            m_scene = null;
        }
    }
}
