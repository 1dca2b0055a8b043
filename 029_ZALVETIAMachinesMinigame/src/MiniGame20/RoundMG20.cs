/*
 * Runs a two-level pick round of a minigame. On level 1 the player picks items whose server
 * results show a win, a multiplied win or a loss, and a loss opens level 2. On level 2 one of five
 * extra items is picked, and the response's bonusState either returns play to level 1 or finishes
 * the game. Touch handlers hand the chosen index to OnRoundItemSelected, and
 * StartSelectedAnimation takes a selection with its response and drives the result animations.
 * Scene-state sequences run through m_executorStates, whose OnExecuteEnded handlers are added
 * before a run and remove themselves when it ends. Restore rebuilds either level from a saved
 * response, and the nested SugarRush panel counts a multiplied win up from its base value frame by
 * frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using Evtero.Ext.Utils;
using Evtero.Fsm;
using Evtero.Renderers;
using ReelsEngine.V2ToV3Migration;
using Evtero.Resource;
using Evtero.Resource.Scene.V2;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using Evtero.Scene.V2.Widgets;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Minigame.MiniGame20
{
    /// <summary>
    /// Level 1 items are the inherited m_items, while level 2 items are kept in m_itemsAdditional.
    /// The two level containers are shown and hidden in turn as play moves between levels.
    /// </summary>
    public class RoundMG20 : SmartMiniGameV2.Round
    {
        #region FIELDS

        /// <summary>
        /// Number of level 2 items. It sizes m_itemsAdditional and m_addidionalText, and
        /// PrepareLevel2 loops exactly this many times, so it must match the items the level 2
        /// scene provides.
        /// </summary>
        private const int m_countAdditionalItems = 5;
        /// <summary>
        /// Level 2 items in index order 0 to 4, built from ItemPattern; an item's position in this
        /// list is the selection index sent for a level 2 pick.
        /// </summary>
        private readonly System.Collections.Generic.List<SmartMiniGameV2.RoundItem> m_itemsAdditional = new System.Collections.Generic.List<SmartMiniGameV2.RoundItem>(m_countAdditionalItems);

        /// <summary>
        /// Scene templates loaded once in Create and built into fresh result objects for each pick
        /// or restore; Dispose clears their object lists.
        /// </summary>
        private SceneResource m_sceneResourceWIN;
        private SceneResource m_sceneResourceLOSE;
        private SceneResource m_sceneResourceSugarRush;
        private SceneResource m_sceneResourceLoseStatic;
        private SceneResource m_sceneResourceLoseRecovery;

        private SceneBuilder m_builder;
        /// <summary>
        /// True when the current pick won. OnItemLevel1Selected reads it to choose the sound and to
        /// decide whether to wait for the win animation, and the level 2 branch sets it before its
        /// sound plays.
        /// </summary>
        private bool m_isWin;

        /// <summary>
        /// Result animation attached to the last picked level 1 item. OnItemLevel1Selected,
        /// AfterCloseSugarRush and PrepareLevel1 act on it, so StartSelectedAnimation or Restore
        /// must set it before they run.
        /// </summary>
        private SceneObject m_sceneResult;
        /// <summary>
        /// Win results waiting to be switched to dim_static by PrepareLevel1 on the next return to
        /// level 1.
        /// </summary>
        private readonly List<SceneObject> m_itemsNeedToDimming = new List<SceneObject>();

        private SugarRush m_sugarRushBIG;
        /// <summary>
        /// Set when the current win carries a multiplier. DoingInLevel1 then runs the sugar rush
        /// sequence instead of updating the total directly, and AfterCloseSugarRush clears it.
        /// </summary>
        private bool m_isMultiplayer = false;
        /// <summary>
        /// Set only during Restore, when the last saved level 1 choice was a loss, so that the
        /// restored loss still leads into level 2.
        /// </summary>
        private bool m_lastSelectionRecoveryLose = false;
        private bool m_isMinigameFinished;
        /// <summary>
        /// Amount won on the latest level 1 pick, used for the result label and the sugar rush
        /// count.
        /// </summary>
        private double m_levelAmount;
        /// <summary>
        /// Running total shown in m_winText, raised by each winning level 1 pick.
        /// </summary>
        private double m_totalWin;
        /// <summary>
        /// Index into m_items of the latest level 1 pick. It names the sugar rush states and tells
        /// PrepareLevel1 which item's result to swap.
        /// </summary>
        private int m_lastSelection;
        /// <summary>
        /// Multiplier taken from the response, 1 when there is none; the level amount is divided by
        /// it to get the base value shown before the count-up.
        /// </summary>
        private int m_multiplayer;

        private SceneObject m_level1Container;
        private SceneObject m_level2Container;
        /// <summary>
        /// Skin index per level 1 item, dealt once in Create and reused so every result animation
        /// on an item shows that item's skin.
        /// </summary>
        private int[] m_skins;
        /// <summary>
        /// WinText labels of the level 2 items, in the order their containers were found;
        /// CreateParametrs writes each icon value into the entry with the same index.
        /// </summary>
        private readonly List<Evtero.Scene.V2.BitmapTextSceneObject> m_addidionalText = new List<Evtero.Scene.V2.BitmapTextSceneObject>(m_countAdditionalItems);

        #endregion

        public RoundMG20(SlotsGame game, string path, Evtero.Xml.XmlNode config)
            : base(game, path, config, 1, ConfigReaderType.Default)
        {
        }

        /// <summary>
        /// Create anumation
        /// </summary>
        public override void Create(Evtero.Content.IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, MinigameStartParams startParams)
        {
            // The base creation runs before anything here reads the inherited m_scene, m_items and
            // m_configReader.
            base.Create(contentManager, response, soundManager, startParams);

            m_level2Container = m_scene.FindById<SceneObject>("Level2");
            m_level1Container = m_scene.FindById<SceneObject>("Level1");

            var panelSugarRush = m_scene.FindById<SceneObject>("shugarRush_All");
            // The sugar rush panel is wrapped once and kept hidden until a multiplied win shows it
            // in DoingInLevel1.
            m_sugarRushBIG = new SugarRush(panelSugarRush);
            Utils.SetVisibility(m_sugarRushBIG.Scene, false);

            // Builds the five level 2 items from ItemPattern and PrizeTextPattern with indices 0
            // to 4; a null PrizeTextPattern becomes an empty string before formatting.
            for (int i = 0; i < m_countAdditionalItems; i++)
            {
                var item = new SmartMiniGameV2.RoundItem(
                                m_level2Container.FindById<SceneObject>(string.Format(m_configReader.ItemPattern, i)),
                                string.Format(m_configReader.PrizeTextPattern ?? string.Empty, i));

                // Only items whose container was found get the touch handler and a WinText entry.
                // m_addidionalText can therefore be shorter than m_itemsAdditional, while the item
                // itself is still added.
                if (item.Container != null)
                {
                    (item.Container as SceneObject).TouchEvent += ContainerOnTouchUp;
                    var textPrice = item.Container.FindById<BitmapTextSceneObject>("WinText");
                    m_addidionalText.Add(textPrice);
                }                

                m_itemsAdditional.Add(item);
            }

            // Deals skins without repeats: pattern starts as 0 to ItemsCount-1, and each item
            // takes a random remaining value, which is then removed. With ItemsCount 4 and four
            // items, the skins are a random ordering of 0, 1, 2, 3. If m_items outnumbers
            // ItemsCount, pattern runs empty and pattern[index] throws.
            m_skins = new int[m_items.Count];
            var rnd = new System.Random();
            var pattern = new System.Collections.Generic.List<int>();
            for (int skins = 0; skins < m_configReader.ItemsCount; skins++)
            {
                pattern.Add(skins);
            }
            for (int i = 0; i < m_items.Count; i++)
            {
                int index = rnd.Next(0, pattern.Count);
                int v = pattern[index];
                pattern.Remove(v);
                m_skins[i] = v;

                // Every ForSkin child of the item receives the skinN event, so its state machine
                // shows the dealt skin.
                var skinedObjs = m_items[i].Container.FindAllById<SceneObject>("ForSkin");
                foreach(var skin in skinedObjs)
                {
                    skin.StateMachine.SendEvent(new Evtero.Events.ParamEvent<string>("skin" + m_skins[i]));
                }
            }  

            // The builder and result templates must exist before Restore below, because Restore
            // builds result objects from them.
            m_builder = new SceneBuilder(Game, contentManager);
            m_sceneResourceWIN = contentManager.Load<SceneResource>("bonus/round1/sceneWin.object");
            m_sceneResourceLOSE = contentManager.Load<SceneResource>("bonus/round1/sceneLoseAnim.object");
            m_sceneResourceLoseStatic = contentManager.Load<SceneResource>("bonus/round1/sceneLoseStatic.object");
            m_sceneResourceSugarRush = contentManager.Load<SceneResource>("bonus/round1/sceneBigwin.object");
            m_sceneResourceLoseRecovery = contentManager.Load<SceneResource>("bonus/round1/sceneLoseRec.object");

            // A restored session with saved choices rebuilds the board; otherwise play starts on
            // level 1 with level 2 hidden.
            if (startParams.IsRestored && response.userChoices != null)
            {
                Restore(response);
            }
            else
            {
                Utils.SetVisibility(m_level2Container, false);
            }
        }

        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
            // A restored response's levelAmount is taken as the running total shown in m_winText.
            m_totalWin = mBonusStartGameMessage.levelAmount;

            m_winText.TextRenderer.Text = m_totalWin.StringSeparatedByCommaFromNumber();

            // KEYPOSITION lists the level 1 indices whose wins use the sugar rush scene.
            // IsCandyRushAvaible removes each match from this list as the choices are replayed.
            var candyRushItems = mBonusStartGameMessage.GetAdditionalValueList<int>("KEYPOSITION");
            SetRoundTouchable(false);

            // Without USER_CHOISE_IN_NEW_LEWEL, the saved choices are replayed as a chain of
            // animations. With it, a level 2 pick was pending, and the recovery branch further
            // down rebuilds level 1 statically and plays the return from level 2.
            if (!mBonusStartGameMessage.GetAdditionalValue<bool>("USER_CHOISE_IN_NEW_LEWEL", false))
            {
                //Old restore
                var states = new List<AbstractState>(mBonusStartGameMessage.userChoices.Count);
                // states, sceneObjects and m_winning are filled in choice order and indexed
                // together by the chaining loop below.
                var sceneObjects = new List<SceneObject>(mBonusStartGameMessage.userChoices.Count);
                var m_winning = new List<bool>();
                for (int i = 0; i < mBonusStartGameMessage.userChoices.Count; i++)
                {
                    // userChoices[i] is a level 1 item index and values[i] the amount won on it,
                    // zero for a loss. Each chosen item is set to result and disabled, so
                    // SetRoundTouchable never re-enables it.
                    var indexSelection = mBonusStartGameMessage.userChoices[i];

                    // set state item
                    m_items[indexSelection].SetState("result");
                    (m_items[indexSelection].Container as AbstractButton).IsTouchable = false;
                    m_items[indexSelection].Enable = false;

                    SceneObject activeAnimation;
                    // A nonzero value builds a win scene, or the sugar rush scene if the index is
                    // in KEYPOSITION, and writes the amount into its WinText.
                    if (mBonusStartGameMessage.values[i] != 0)
                    {
                        m_winning.Add(true);
                        var res = IsCandyRushAvaible(candyRushItems, indexSelection) ? m_sceneResourceSugarRush : m_sceneResourceWIN;
                        // If the chosen template is missing, restoring stops here.
                        if (res == null)
                        {
                            return;
                        }
                        activeAnimation = m_builder.BuildSceneObject<SceneObject>("root", res);

                        var text = activeAnimation.FindById<BitmapTextSceneObject>("WinText").TextRenderer;
                        text.Text = mBonusStartGameMessage.values[i].ToString();
                    }
                    else
                    {
                        m_winning.Add(false);
                        // Only a loss on the last choice builds the full lose animation and is
                        // kept as m_sceneResult and m_lastSelection, because that loss must still
                        // lead into level 2. Earlier losses get the recovery scene.
                        if (i + 1 == mBonusStartGameMessage.userChoices.Count)
                        {
                            m_lastSelectionRecoveryLose = true;
                            m_lastSelection = mBonusStartGameMessage.userChoices[i];
                            if (m_sceneResourceLOSE == null)
                            {
                                return;
                            }
                            activeAnimation = m_builder.BuildSceneObject<SceneObject>("root", m_sceneResourceLOSE);
                            m_sceneResult = activeAnimation;
                        }
                        else
                        {
                            if (m_sceneResourceLOSE == m_sceneResourceLoseRecovery)
                            {
                                return;
                            }
                            activeAnimation = m_builder.BuildSceneObject<SceneObject>("root", m_sceneResourceLoseRecovery);
                        }
                    }
                    m_items[indexSelection].Container.AddChild(activeAnimation);
                    sceneObjects.Add(activeAnimation);
                    // The result scene's ForSkin child takes the item's skin from m_skins.
                    var sceneSkin = activeAnimation.FindById<SceneObject>("ForSkin");
                    sceneSkin.StateMachine.SendEvent(new Evtero.Events.ParamEvent<string>("skin" + m_skins[indexSelection]));

                    // After a final loss, the last choice plays anim; every other result plays
                    // dim_anim. The flag is set only while the last choice is handled, so earlier
                    // iterations always pick dim_anim.
                    var state = activeAnimation.StateMachine.FindStateById<AbstractState>(m_lastSelectionRecoveryLose ? "anim" : "dim_anim");
                    states.Add(state);
                }

                // Chains the animations: when state i's enter action is Done, the sound for choice
                // i+1 plays and object i+1 starts. With three choices ending in a loss, objects 0
                // and 1 play dim_anim and object 2 plays anim.
                for (int i = 0; i < states.Count; i++)
                {
                    // Copies i so that each closure keeps its own index.
                    int index = i;
                    if (index + 1 < states.Count)
                    {
                        EventUtils.SubscribeFireOnceEvent(
                            action => (states[index].EnterAction as Evtero.Actions.AbstractAction).Done += action,
                            action => (states[index].EnterAction as Evtero.Actions.AbstractAction).Done -= action,
                            () =>
                            {
                                if (SoundManager != null)
                                {
                                    SoundManager.Play(m_winning[index + 1] ? "item_win" : "item_lose", false);
                                }
                                // index + 2 == states.Count means the next object is the last one,
                                // which plays anim when the restored round ended on a loss.
                                if ((index + 2 == states.Count && m_lastSelectionRecoveryLose))
                                {
                                    sceneObjects[index + 1].StateMachine.SendEvent(new Evtero.Events.ParamEvent<string>("anim"));
                                }
                                else
                                {
                                    sceneObjects[index + 1].StateMachine.SendEvent(new Evtero.Events.ParamEvent<string>("dim_anim"));
                                }
                            });
                    }
                    else
                    {
                        // After the last animation, a final loss shows level 2 and runs the
                        // GotoLevel2 sequence, whose end handler enables the level 2 items;
                        // otherwise level 1 becomes touchable again.
                        EventUtils.SubscribeFireOnceEvent(
                            action => (states[index].EnterAction as Evtero.Actions.AbstractAction).Done += action,
                            action => (states[index].EnterAction as Evtero.Actions.AbstractAction).Done -= action,
                            () =>
                            {
                                if (m_lastSelectionRecoveryLose)
                                {
                                    Utils.SetVisibility(m_level2Container, true);
                                    m_executorStates.OnExecuteEnded += GotoLevel2;
                                    m_executorStates.Execute(Scene, "GotoLevel2");
                                }
                                else
                                {
                                    SetRoundTouchable(true);
                                }
                            });
                    }

                }

                // Starts the chain with the first choice, and a single choice that was a final
                // loss plays anim directly. m_winning[0] and sceneObjects[0] are indexed here, so
                // userChoices must not be empty on this path.
                SoundManager.Play(m_winning[0] ? "item_win" : "item_lose", false);
                sceneObjects[0].StateMachine.SendEvent(new Evtero.Events.ParamEvent<string>(m_lastSelectionRecoveryLose && states.Count == 1
                                                                                                  ? "anim"
                                                                                                  : "dim_anim"));
                //end old restore
            }
            else
            {
                //Recovery 
                Utils.SetVisibility(m_level1Container, false);
                // RESTORE_CHOISES holds the level 2 icon values, widened to long for
                // CreateParametrs.
                var restoreValues = mBonusStartGameMessage.GetAdditionalValueList<int>("RESTORE_CHOISES");
                List<long> icons = restoreValues.Select(x => (long)x).ToList();
                SetAdditionalItemsToucheble(false);

                // Moves the scene's state machine to level2_recovery before the level 1 results
                // are rebuilt underneath it.
                Scene.GetStateMachine().SendEvent(new Evtero.Events.ParamEvent<string>("level2_recovery"));

                // Rebuilds each saved level 1 choice as a static result. Wins go straight to
                // dim_static with their amount and skin, and losses use the static lose scene in
                // dim_anim.
                for (int i = 0; i < mBonusStartGameMessage.userChoices.Count; i++)
                {
                    var indexSelection = mBonusStartGameMessage.userChoices[i];

                    m_items[indexSelection].SetState("result");
                    (m_items[indexSelection].Container as AbstractButton).IsTouchable = false;
                    m_items[indexSelection].Enable = false;
                    SceneObject activeAnimation;
                    if (mBonusStartGameMessage.values[i] != 0)
                    {
                        var res = IsCandyRushAvaible(candyRushItems, indexSelection) ? m_sceneResourceSugarRush : m_sceneResourceWIN;
                        if (res == null)
                        {
                            return;
                        }
                        activeAnimation = m_builder.BuildSceneObject<SceneObject>("root", res);
                        m_items[indexSelection].Container.AddChild(activeAnimation);
                        var text = activeAnimation.FindById<BitmapTextSceneObject>("WinText").TextRenderer;
                        text.Text = mBonusStartGameMessage.values[i].ToString();
                        var sceneSkin = activeAnimation.FindById<SceneObject>("ForSkin");
                        sceneSkin.StateMachine.SendEvent(new Evtero.Events.ParamEvent<string>("skin" + m_skins[indexSelection]));
                        activeAnimation.StateMachine.SendEvent(new Evtero.Events.ParamEvent<string>("dim_static"));
                    }
                    else
                    {
                        if (m_sceneResourceLoseStatic == null)
                        {
                            return;
                        }

                        activeAnimation = m_builder.BuildSceneObject<SceneObject>("root", m_sceneResourceLoseStatic);
                        m_items[indexSelection].Container.AddChild(activeAnimation);
                        activeAnimation.StateMachine.SendEvent(new Evtero.Events.ParamEvent<string>("dim_anim"));
                    }
                }

                // STATE_ITEMS[0] is taken as the level 2 item that was picked and marks that item
                // as win or lose in the parameters; the list must not be empty.
                var restoreState = mBonusStartGameMessage.GetAdditionalValueList<int>("STATE_ITEMS");
                var executeParametrs = CreateParametrs(restoreState[0], icons);


                // GotoLevel1 is subscribed before the run, so when the sequence ends the music
                // switches to bg1, level 2 hides and level 1 becomes touchable. The two named
                // actions let the sequence play item_win2 and show level 1 at its own points.
                m_executorStates.OnExecuteEnded += GotoLevel1;
                var actions = new Dictionary<string, Evtero.Actions.AbstractAction>();
                var actionItemSelection = new Evtero.Actions.Interval.EmptyIntervalAction();
                actionItemSelection.Beginning += () => SoundManager.Play("item_win2", false);
                actions.Add("ActionItemSelectionPlay", actionItemSelection);
                var actionLevel1 = new Evtero.Actions.Interval.EmptyIntervalAction();
                actionLevel1.Beginning += () => Utils.SetVisibility(m_level1Container, true);
                actions.Add("ActionGotoLevel1", actionLevel1);
                m_executorStates.Execute(Scene, "GotoLevel1", executeParametrs, actions);
            }
        }

        /// <summary>
        /// Null response values are treated as a fresh start that shows the intro popup; otherwise
        /// play resumes by making level 1 touchable.
        /// </summary>
        protected override void ShowIntroScene(MinigameStartParams startParams, BonusLevelResponse response)
        {
            if (response.values == null)
            {
                PopupRound.ShowIntroScene();
            }
            else
            {
                SetRoundTouchable(true);
            }
        }

        /// <summary>
        /// Returns whether indexSelection is in keysPositions, and removes the first match so each
        /// saved position serves one choice only. A null or empty list returns false. The loop
        /// breaks right after Remove, so the list is never enumerated after it changes.
        /// </summary>
        private bool IsCandyRushAvaible(List<int> keysPositions, int indexSelection)
        {
            bool isCandyRush = false;
            if (keysPositions != null && keysPositions.Count > 0)
            {
                foreach (var keyPosition in keysPositions)
                {
                    if (keyPosition == indexSelection)
                    {
                        isCandyRush = true;
                        keysPositions.Remove(keyPosition);
                        break;
                    }
                }
            }

            return isCandyRush;
        }

        /// <summary>
        /// Touch handler of the level 2 items. It disables all of them, then reports the item's
        /// list position, or -1 when IgnoreUserSelection is set.
        /// </summary>
        private void ContainerOnTouchUp(Evtero.Components.GameComponent sceneObject, Evtero.Events.AbstractTouchEvent e)
        {
            SetAdditionalItemsToucheble(false);

            var container = sceneObject as Button;
            var item = m_itemsAdditional.FirstOrDefault(i => i.Container.Equals(container));
            int indexSelection = m_configReader.IgnoreUserSelection ? -1 : m_itemsAdditional.IndexOf(item);
            OnRoundItemSelected(indexSelection);
        }

        /// <summary>
        /// Start animation for selected round item.
        /// </summary>
        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            // Null icons, or exactly ItemsCount icons, mean a level 1 pick; any other icon count
            // is read as a level 2 result.
            if (response.icons == null || (response.icons != null && response.icons.Count == m_configReader.ItemsCount))
            {
                m_isMinigameFinished = isMinigameFinished;
                m_lastSelection = selection;
                // Resets the multiplier to 1 on each pick, so a previous multiplied win does not
                // carry over.
                m_multiplayer = 1;
                // A nonzero levelAmount is a win: it is added to m_totalWin and builds either a
                // win result or a sugar rush result.
                if (response.levelAmount != 0)
                {
                    m_levelAmount = response.levelAmount;
                    m_totalWin += response.levelAmount;

                    //result animation
                    if (response.multiplayer != 0)
                    {
                        m_isMultiplayer = true;
                        if (m_sceneResourceSugarRush == null)
                        {
                            return;
                        }
                        m_sceneResult = m_builder.BuildSceneObject<SceneObject>("root", m_sceneResourceSugarRush);
                        // The multiplier is response.multiplayer times 0.1, truncated, with 0
                        // raised to 1. For 30 this gives 3; for 5 it gives 0, which becomes 1.
                        m_multiplayer = (int)(response.multiplayer * 0.1);
                        m_multiplayer = m_multiplayer != 0 ? m_multiplayer : 1;
                    }
                    else
                    {
                        if (m_sceneResourceWIN == null)
                        {
                            return;
                        }
                        m_sceneResult = m_builder.BuildSceneObject<SceneObject>("root", m_sceneResourceWIN);
                    }
                    m_isWin = true;
                    // Computes the base value shown before any count-up. With levelAmount 300 and
                    // multiplayer 30, m_multiplayer is 3 and balance is 100. Multiplayer 5 leaves
                    // m_multiplayer at 1 and divides by 5, giving 60. Multiplayer exactly 1 shows
                    // 1, and no multiplier shows 300.
                    double balance;
                    if (m_multiplayer == 1 && response.multiplayer != 0)
                    {
                        if (response.multiplayer == 1)
                        {
                            balance = 1;
                        }
                        else
                        {
                            balance = m_levelAmount / response.multiplayer;
                        }
                    }
                    else if (m_multiplayer > 1)
                    {
                        balance = m_levelAmount / m_multiplayer;
                    }
                    else
                    {
                        balance = m_levelAmount;
                    }
                    m_sceneResult.FindById<BitmapTextSceneObject>("WinText").TextRenderer.Text = balance + string.Empty;

                    // Queued so that PrepareLevel1 dims this result when play next returns from
                    // level 2.
                    m_itemsNeedToDimming.Add(m_sceneResult);

                }
                else //lose case
                {
                    // A loss hooks the lose animation's Done, so once it has played, level 2 is
                    // prepared and the GotoLevel2 sequence runs; its end handler then switches the
                    // music and enables the level 2 items.
                    m_isWin = false;
                    if (m_sceneResourceLOSE == null)
                    {
                        return;
                    }
                    m_sceneResult = m_builder.BuildSceneObject<SceneObject>("root", m_sceneResourceLOSE);
                    void Action()
                    {
                        PrepareLevel2();
                        m_executorStates.Execute(Scene, "GotoLevel2");
                        m_executorStates.OnExecuteEnded += GotoLevel2;
                    }
                    var state = m_sceneResult.StateMachine.FindStateById<AbstractState>("anim");
                    var action = (state.EnterAction as Evtero.Actions.AbstractAction);
                    action.Done += Action;
                }
                // The result is attached and skinned before the item enters result. Its
                // OnStateEntered then starts the animation in OnItemLevel1Selected.
                m_items[selection].Container.AddChild(m_sceneResult);

                var sceneSkin = m_sceneResult.FindById<SceneObject>("ForSkin");
                sceneSkin.StateMachine.SendEvent(new Evtero.Events.ParamEvent<string>("skin" + m_skins[selection]));

                m_items[selection].OnStateEntered += OnItemLevel1Selected;
                m_items[selection].SetState("result");
            }
            else
            {
                // Level 2 outcome: icons hold one value per level 2 item, which are turned into
                // state parameters for the scene sequence.
                var icons = new List<long>(m_countAdditionalItems);
                icons.AddRange(response.icons);

                var parameters = CreateParametrs(selection, icons);

                var actions = new Dictionary<string, Evtero.Actions.AbstractAction>();
                var actionItemSelectionPlay = new Evtero.Actions.Interval.EmptyIntervalAction();
                actionItemSelectionPlay.Beginning += () =>
                {
                    if (SoundManager != null)
                    {
                        SoundManager.Play(m_isWin ? "item_win2" : "item_win", false);
                    }
                };

                // OPEN returns to level 1: the sequence plays item_win2 and calls PrepareLevel1 at
                // its named actions, and GotoLevel1 runs when it ends. Any other state runs
                // finish, and FinishBonusGame completes the minigame.
                if (response.bonusState == "OPEN")
                {
                    // m_isWin is set here, before the sequence starts, so the sound lambda already
                    // reads the new value.
                    m_isWin = true;
                    m_executorStates.OnExecuteEnded += GotoLevel1;
                    actions.Add("ActionItemSelectionPlay", actionItemSelectionPlay);
                    var actionGotoLevel1 = new Evtero.Actions.Interval.EmptyIntervalAction();
                    actionGotoLevel1.Beginning += PrepareLevel1;
                    actions.Add("ActionGotoLevel1", actionGotoLevel1);
                    m_executorStates.Execute(Scene, "GotoLevel1", parameters, actions);
                }
                else
                {
                    m_isWin = false;
                    actions.Add("ActionItemSelectionFinish", actionItemSelectionPlay);
                    m_executorStates.OnExecuteEnded += FinishBonusGame;
                    m_executorStates.Execute(Scene, "finish", parameters, actions);
                }
            }
        }

        /// <summary>
        /// Packs parameters for a level 2 sequence. Slots 0 and 1 hold the picked item's state and
        /// path, and each other item adds a state and path pair from slot 2 on. With five icons and
        /// selection 2, slots 0-1 are item 2 and slots 2-9 are items 0, 1, 3 and 4. An icon of 0
        /// maps to win or dimmed_win, any other value to lose or dimmed_lose.
        /// </summary>
        private object[] CreateParametrs(int selection, List<long> icons)
        {
            var result = new object[10];
            int index = 2;
            for (int i = 0; i < icons.Count; i++)
            {
                if (i != selection)
                {
                    result[index++] = icons[i] == 0 ? "dimmed_win" : "dimmed_lose";
                    result[index++] = "Level2." + string.Format(m_configReader.ItemPattern, i);
                }
                else
                {
                    result[0] = icons[i] == 0 ? "win" : "lose";
                    result[1] = "Level2." + string.Format(m_configReader.ItemPattern, i);
                }
                // Each icon value is also written to the level 2 label with the same index.
                m_addidionalText[i].TextRenderer.Text = icons[i].ToString();
            }
            return result;
        }

        /// <summary>
        /// Each executor end handler removes itself first, so it runs once per sequence even though
        /// OnExecuteEnded is shared.
        /// </summary>
        private void FinishBonusGame(object sender, SmartMiniGameV2.ExecuteArgs executeArgs)
        {
            m_executorStates.OnExecuteEnded -= FinishBonusGame;
            OnFinishAnimationCompleted();
        }

        /// <summary>
        /// End of the move to level 2: the music switches to bg2, level 1 is hidden and the level 2
        /// items accept touch.
        /// </summary>
        private void GotoLevel2(object sender, SmartMiniGameV2.ExecuteArgs executeArgs)
        {
            m_executorStates.OnExecuteEnded -= GotoLevel2;

            SoundManager.Stop("bg1");
            SoundManager.Play("bg2", true);
            Utils.SetVisibility(m_level1Container, false);
            SetAdditionalItemsToucheble(true);
        }
        /// <summary>
        /// End of the move back to level 1: the music returns to bg1, level 2 is hidden and level
        /// 1's still-enabled items accept touch.
        /// </summary>
        private void GotoLevel1(object sender, SmartMiniGameV2.ExecuteArgs executeArgs)
        {
            m_executorStates.OnExecuteEnded -= GotoLevel1;

            SoundManager.Stop("bg2");
            SoundManager.Play("bg1", true);
            Utils.SetVisibility(m_level2Container, false);

            SetRoundTouchable(true);
        }

        /// <summary>
        /// Runs once per pick when the item enters result. It unsubscribes itself, starts the
        /// result's anim state and plays the matching sound. Only a win waits for anim to finish
        /// before DoingInLevel1; a loss is carried on by the Done handler set in
        /// StartSelectedAnimation.
        /// </summary>
        private void OnItemLevel1Selected(object sender, System.EventArgs eventArgs)
        {
            (sender as SmartMiniGameV2.RoundItem).OnStateEntered -= OnItemLevel1Selected;
            void Action()
            {
                DoingInLevel1();
            }
            if (m_isWin)
            {
                var state = m_sceneResult.StateMachine.FindStateById<AbstractState>("anim");
                var action = (state.EnterAction as Evtero.Actions.AbstractAction);
                action.Done += Action;
            }
            SoundManager.Play(m_isWin ? "item_win" : "item_lose", false);
            m_sceneResult.StateMachine.SendEvent(new Evtero.Events.ParamEvent<string>("anim"));
        }

        /// <summary>
        /// At the end of the game, every level 1 item that is still touchable gets a not-selected
        /// animation with its skin and is made untouchable.
        /// </summary>
        private void ShowFinishAnimation()
        {
            var items = new List<SceneObject>();
            var rAnim = m_contentManager.Load<SceneResource>("bonus/round1/sceneLoseNotSelected.object");

            bool re = false;
            for (int i = 0; i < m_configReader.ItemsCount; i++)
            {
                if (Scene != null)
                {
                    if (m_items[i].Container is AbstractButton active && active.IsTouchable)
                    {
                        active.IsTouchable = false;
                        re = true;
                        if (rAnim == null)
                        {
                            return;
                        }
                        SceneObject activeAnimation = m_builder.BuildSceneObject<SceneObject>("root", rAnim);
                        m_items[i].Container.AddChild(activeAnimation);

                        var sceneSkin = activeAnimation.FindById<SceneObject>("ForSkin");
                        sceneSkin.StateMachine.SendEvent(new Evtero.Events.ParamEvent<string>("skin" + m_skins[i]));

                        items.Add(activeAnimation);
                        m_items[i].SetState("result");
                    }
                }
            }

            // All the new animations play dim_anim, but only the first one's Done completes the
            // game. With no such item, completion is reported at once.
            if (re)
            {
                var isTake = true;
                foreach (var sceneObject in items)
                {
                    var state = sceneObject.StateMachine.FindStateById<AbstractState>("dim_anim");
                    var action = (state.EnterAction as Evtero.Actions.AbstractAction);
                    if (isTake)
                    {
                        action.Done += OnFinishAnimationCompleted;
                        isTake = false;
                    }
                    sceneObject.StateMachine.SendEvent(new Evtero.Events.ParamEvent<string>(state.Id));
                }               
            }
            else
            {
                OnFinishAnimationCompleted();
            }
        }

        /// <summary>
        /// Without a multiplier, the total is shown and the game either finishes or lets the player
        /// pick again.
        /// </summary>
        private void DoingInLevel1()
        {
            if (!m_isMultiplayer)
            {
                m_winText.TextRenderer.Text = m_totalWin.StringSeparatedByCommaFromNumber();
                if (m_isMinigameFinished)
                {
                    ShowFinishAnimation();
                }
                else
                {
                    SetRoundTouchable(true);
                }
            }
            else
            {
                // The sugar rush sequence gets the fromItem and toItem state names for the picked
                // item, for example fromItem2 and toItem2 for item 2.
                object[] param = new object[2];
                param[0] = "fromItem" + m_lastSelection;
                param[1] = "toItem" + m_lastSelection;
                var actions = new Dictionary<string, Evtero.Actions.AbstractAction>();
                var actionItemSelectionPlay = new Evtero.Actions.Interval.EmptyIntervalAction();
                // At Increase the panel begins counting and the increase sound plays; at CandyAnim
                // counting stops on the full amount. Both steps act only when SoundManager is
                // present.
                actionItemSelectionPlay.Beginning += () =>
                {
                    if (SoundManager != null)
                    {
                        m_sugarRushBIG.SetStartTextAnimation(true);
                        SoundManager.Play("increase", false);
                    }
                };
                actions.Add("Increase", actionItemSelectionPlay);

                var actionSugarRush = new Evtero.Actions.Interval.EmptyIntervalAction();
                actionSugarRush.Beginning += () =>
                {
                    if (SoundManager != null)
                    {
                        m_sugarRushBIG.SetStartTextAnimation(false);
                        SoundManager.Stop("increase");
                        SoundManager.Play("congratulations", false);
                    }
                };
                actions.Add("CandyAnim", actionSugarRush);
                // Counts from the base value to the full amount, for example from 100 to 300 for a
                // win of 300 with multiplier 3.
                m_sugarRushBIG.SetBalanceAnimation(m_levelAmount / m_multiplayer, m_levelAmount);
                Utils.SetVisibility(m_sugarRushBIG.Scene, true);
                m_executorStates.OnExecuteEnded += AfterCloseSugarRush;
                SoundManager.Stop("bg1");
                m_executorStates.Execute(Scene, "SugarRushGo", param, actions);
            }
        }

        /// <summary>
        /// After sugar rush, the picked result shows the full level amount in its static state, the
        /// panel hides, the total updates and bg1 resumes, and then the game either finishes or
        /// continues.
        /// </summary>
        private void AfterCloseSugarRush(object sender, SmartMiniGameV2.ExecuteArgs executeArgs)
        {
            m_executorStates.OnExecuteEnded -= AfterCloseSugarRush;
            m_isMultiplayer = false;
            m_sceneResult.FindById<BitmapTextSceneObject>("WinText").TextRenderer.Text = m_levelAmount.StringSeparatedByCommaFromNumber();
            m_sceneResult.StateMachine.SendEvent(new Evtero.Events.ParamEvent<string>("static"));
            Utils.SetVisibility(m_sugarRushBIG.Scene, false);
            m_winText.TextRenderer.Text = m_totalWin.StringSeparatedByCommaFromNumber();

            if (SoundManager != null)
            {
                SoundManager.Play("bg1", true);
            }

            if (m_isMinigameFinished)
            {
                ShowFinishAnimation();
            }
            else
            {
                SetRoundTouchable(true);
            }
        }

        /// <summary>
        /// Level 1 touch handler: the pressed item is disabled for good, and all level 1 items are
        /// locked until the result has played.
        /// </summary>
        protected override void ButtonOnUp(Evtero.Components.GameComponent obj, Evtero.Events.AbstractTouchEvent e)
        {
            var v = obj as Button;
            v.IsTouchable = false;
            SetRoundTouchable(false);

            var item = m_items.FirstOrDefault(i => i.Container.Equals(v));
            item.Enable = false;

            int indexSelection = m_configReader.IgnoreUserSelection ? -1 : m_items.IndexOf(item);

            OnRoundItemSelected(indexSelection);
        }

        /// <summary>
        /// Only enabled items change, so picked items stay untouchable whenever the round is
        /// reopened.
        /// </summary>
        public override void SetRoundTouchable(bool isTouchable)
        {
            foreach (var r in m_items)
            {
                if (r.Enable)
                {
                    r.IsTouchable = isTouchable;
                }
            }
        }

        private void SetAdditionalItemsToucheble(bool enable)
        {
            foreach (var r in m_itemsAdditional)
            {
                r.IsTouchable = enable;
            }
        }

        /// <summary>
        /// Runs when the return to level 1 begins. Queued wins go to dim_static, and the last
        /// picked item's lose animation is disposed and replaced by the static lose scene before
        /// level 1 is shown.
        /// </summary>
        private void PrepareLevel1()
        {
            foreach (var animationResult in m_itemsNeedToDimming)
            {
                animationResult.StateMachine.SendEvent(new Evtero.Events.ParamEvent<string>("dim_static"));
            }
            m_itemsNeedToDimming.Clear();
            m_items[m_lastSelection].Container.RemoveChild(m_sceneResult);
            m_sceneResult.Dispose();
            m_sceneResult = null;
            var item = m_builder.BuildSceneObject<SceneObject>("root", m_sceneResourceLoseStatic);
            m_items[m_lastSelection].Container.AddChild(item);
            Utils.SetVisibility(m_level1Container, true);
        }

        /// <summary>
        /// Shows level 2 with every item reset to up and untouchable; GotoLevel2 enables them when
        /// the sequence ends.
        /// </summary>
        private void PrepareLevel2()
        {
            Utils.SetVisibility(m_level2Container, true);
            for (int i = 0; i < m_countAdditionalItems; i++)
            {
                m_itemsAdditional[i].IsTouchable = false;
                m_itemsAdditional[i].SetState("up");
            }
        }

        /// <summary>
        /// After the start popup closes, the welcome sound stops, bg1 starts looping and
        /// start_welcome plays once.
        /// </summary>
        protected override void AfterCloseStartPopup(object sender, EventArgs eventArgs)
        {
            if (SoundManager != null)
            {
                SoundManager.Stop("welcome");
                SoundManager.Play("bg1", true);
                SoundManager.Play("start_welcome", false);
            }
        }

        /// <summary>
        /// Disposes the sugar rush panel, then clears the object lists of all five loaded templates
        /// before the base disposal.
        /// </summary>
        public override void Dispose()
        {
            var dispose = m_sugarRushBIG;
            if (dispose != null)
            {
                dispose.Dispose();
            }

            m_itemsNeedToDimming.Clear();
            m_sceneResourceLoseRecovery.Objects.Clear();
            m_sceneResourceWIN.Objects.Clear();
            m_sceneResourceLOSE.Objects.Clear();
            m_sceneResourceLoseStatic.Objects.Clear();
            m_sceneResourceSugarRush.Objects.Clear();
            base.Dispose();
        }

        /// <summary>
        /// Wraps the sugar rush panel and counts its displayed amount up by one per step, with the
        /// steps spaced so the count fits the arrow_anim duration.
        /// </summary>
        private class SugarRush : SceneObject
        {
            #region FIELDS
            public readonly SceneObject Scene;
            private readonly BitmapTextSceneObject m_txtTotalWin;

            /// <summary>
            /// Total duration of the panel's arrow_anim action in milliseconds, read once in the
            /// constructor.
            /// </summary>
            private readonly float m_timeDuration;
            private bool m_isNeedUpdateBalance;

            /// <summary>
            /// Milliseconds between count steps, set by SetBalanceAnimation.
            /// </summary>
            private float deltaTime;

            private float m_timeStart;
            private double toValue;
            private double m_currenValue;
            private bool m_isNeedRememberTime;
            #endregion

            public SugarRush(SceneObject scene) : base(scene.Game)
            {
                Scene = scene;
                // UpdateTotalWin runs on every frame pulse of the panel until Dispose removes it.
                Scene.FramePulse.FramePulsate += UpdateTotalWin;

                var anim = Evtero.Ext.GameComponentExtensions.CollectParallelAction(Scene, "arrow_anim");
                m_timeDuration = anim.DurationInMilliseconds;
                m_txtTotalWin = Scene.FindById<BitmapTextSceneObject>("SugarRushText");
            }

            /// <summary>
            /// Enabling starts counting on the next frame, which records the start time; disabling
            /// stops counting and shows the target value.
            /// </summary>
            public void SetStartTextAnimation(bool enable)
            {
                m_isNeedUpdateBalance = enable;
                m_isNeedRememberTime = enable;
                if (!enable)
                {
                    m_txtTotalWin.TextRenderer.Text = toValue.StringSeparatedByCommaFromNumber();
                }
            }

            /// <summary>
            /// On each frame, once deltaTime has passed since the last step and the target is not
            /// yet reached, shows the current value and then increments it. At most one step runs
            /// per frame, so frames longer than deltaTime slow the count.
            /// </summary>
            private void UpdateTotalWin(float gameTime)
            {
                if (m_isNeedUpdateBalance)
                {
                    if (m_isNeedRememberTime)
                    {
                        m_timeStart = (float)Game.TotalTime.TotalMilliseconds;
                        m_isNeedRememberTime = false;
                    }                    
                    if (m_timeStart + deltaTime <= Game.TotalTime.TotalMilliseconds && m_currenValue < toValue)
                    {
                        m_timeStart = (float)Game.TotalTime.TotalMilliseconds;
                        m_txtTotalWin.TextRenderer.Text = (m_currenValue++).StringSeparatedByCommaFromNumber();
                    }
                }
            }

            /// <summary>
            /// Sets the start value, the target and the step time. With arrow_anim at 2000 ms, from
            /// 100 and to 300, steps are 10 ms apart over 200 values. When from equals to, counting
            /// starts at 1 and the step time is the duration divided by from, for example 40 ms for
            /// 50.
            /// </summary>
            public void SetBalanceAnimation(double from, double to)
            {
                if (from == to)
                {
                    m_txtTotalWin.TextRenderer.Text = 1.ToString();
                    m_currenValue = 1;
                    toValue = to;
                    deltaTime = m_timeDuration / (float)from;
                }
                else
                {
                    m_txtTotalWin.TextRenderer.Text = from.ToString();
                    m_currenValue = from;
                    toValue = to;
                    deltaTime = m_timeDuration / (float)(toValue - from);
                }
            }

            /// <summary>
            /// Stops the frame updates before disposing the wrapped scene.
            /// </summary>
            public void Dispose()
            {
                Scene.FramePulse.FramePulsate -= UpdateTotalWin;
                Scene.Dispose();
            }
        }

    }
}
