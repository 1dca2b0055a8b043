/*
 * Runs a pick-an-item round where each pick reveals an icon type from response.levelAmount. The
 * icon type decides which prize collects the item, which icon replaces the item, which particle
 * effect flies to a target marker, and which executor state runs. Create loads the per-type icons,
 * builds the particle launchers and sets the prizes. A pick disables touch until the executor
 * reports its run has ended. On the final pick, items not held by their icon's prize are swapped
 * for dimmed icons. Started animations are kept so Dispose can stop them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Resource.Scene.V2;
using ZALVETIA.Machines.Sound;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using Evtero.Xml;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Evtero.Ext;
using MoveToObject = Evtero.Ext.MoveToObject;
using Evtero.Ext.Utils;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Minigame.MiniGame35.MiniGame
{
    public class Wild70sRound: RoundWithPrizes
    {
        /// <summary>
        /// Resource paths are built by formatting a WinType into these patterns, which gives its
        /// enum name, e.g. Star gives "bonus/round/Star.object" and "Star_ph0".
        /// </summary>
        private const string BonusPath = @"bonus/round/";
        private const string WinIconeObjectPattern = BonusPath + "{0}.object";
        private const string DimIconeObjectPattern = BonusPath + "{0}_dim.object";
        private const string ParticlesSourcePattern = BonusPath + "{0}_part.object";
        private const string ParticlesTargetPattern = "{0}_ph0";

        /// <summary>
        /// The numeric values match response.levelAmount and response.icons. Values 1 to 4 map to
        /// Prizes[value - 1], Wild applies to every prize, and Bump goes to PrizeBump.
        /// </summary>
        private enum WinType
        {
            Bump = -1,
            Wild = 0,
            Pease = 1,
            Smile = 2,
            Star = 3,
            Lips = 4
        }

        private Dictionary<WinType, SceneResource> winIconeResources = new Dictionary<WinType, SceneResource>();
        private Dictionary<WinType, SceneResource> dimIconeResources = new Dictionary<WinType, SceneResource>(); 
        /// <summary>
        /// Each entry takes a start position, adds a particle object to the scene and returns the
        /// action that moves it to its target marker.
        /// </summary>
        private Dictionary<WinType, Func<Vector2D, AbstractIntervalAction>> ParticlesLauncher = new Dictionary<WinType, Func<Vector2D, AbstractIntervalAction>>();

        private SceneObject _border;
        private SceneBuilder _builder;
        private readonly Prize PrizeBump = new Prize(0, -1);

        /// <summary>
        /// Created lazily by AddAction. Dispose stops every entry.
        /// </summary>
        private List<ActionActivator> _activators;

        public Wild70sRound(SlotsGame game, string path, XmlNode config, int roundId = 1)
            : base(game, path, config, roundId)
        {
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager,
            MinigameStartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);
            _builder = new SceneBuilder(Game, contentManager);
            _border = m_scene.FindById<SceneObject>("border");
            foreach (var item in m_items)
            {
                (item.FirstButtonContainer as SceneObject).TouchEvent += OnItemTouchEvent;
            }
            // The Wild launcher looks the other four launchers up only when it is invoked, so it
            // works whatever order the enum values are added in.
            foreach (WinType type in Enum.GetValues(typeof(WinType)))
            {
                if (type == WinType.Wild)
                {
                    ParticlesLauncher.Add(type, (posotion) => new ParallelInterval(new List<AbstractIntervalAction>()
                        {
                            ParticlesLauncher[WinType.Lips](posotion),
                            ParticlesLauncher[WinType.Star](posotion),
                            ParticlesLauncher[WinType.Smile](posotion),
                            ParticlesLauncher[WinType.Pease](posotion),
                        }));
                }
                else
                {
                    // Bump reuses the Star particle resource but flies to its own "Bump_ph0"
                    // target.
                    String sourcePath = String.Format(ParticlesSourcePattern, type == WinType.Bump ? WinType.Star : type);
                    String targetPath = String.Format(ParticlesTargetPattern, type);
                    SceneResource resources = contentManager.Load<SceneResource>(sourcePath);
                    SceneObject target = m_scene.FindById<SceneObject>(targetPath);
                    ParticlesLauncher.Add(type, (posotion) =>
                    {
                        SceneObject particles = _builder.BuildSceneObject<SceneObject>("root", resources);
                        particles.TransformModel.Position = posotion;
                        particles.DrawOrder = int.MaxValue - 100;
                        m_scene.AddChild(particles);
                        // Plain linear interpolation: at c = 0.5 from a = 0 to b = 10 the
                        // particles sit at 5.
                        return new MoveToObject(particles, target) {DurationInMilliseconds = 920}
                            .WithInterpolateFunction((a, b, c) => a + (b - a)*c);
                    });
                }
                winIconeResources.Add(type, contentManager.Load<SceneResource>(String.Format(WinIconeObjectPattern, type)));
                dimIconeResources.Add(type, contentManager.Load<SceneResource>(String.Format(DimIconeObjectPattern, type)));
            }
            // Duplicate values are dropped first. On a restored round each value is divided by the
            // number of Bump icons already picked plus one. For example, 300 with two earlier
            // bumps becomes 300 / 3 = 100, using integer division.
            IEnumerable<int> prizes = response.values.Distinct();
            if (startParams.IsRestored)
            {
                var items = response.GetAdditionalValueList<int>("RESTORE_ICONS");
                int bumps = items.Count(x => x == (int)WinType.Bump) + 1;
                prizes = prizes.Select(x => x/bumps);
            }
            SetPrizes(prizes.ToList());
        }

        /// <summary>
        /// Pressing an item shows its border state, and releasing anywhere plays the border's
        /// "default" action.
        /// </summary>
        private void OnItemTouchEvent(SceneObject o, Evtero.Events.AbstractTouchEvent e)
        {
            if (e is Evtero.Events.TouchEvent)
            {
                SetYellowBorder(o);
            }
            else if (e is Evtero.Events.UpEvent)
            {
                HideYellowBorder();
            }
        }

        private void HideYellowBorder()
        {
            new ActionActivator(Game.FramePulse, (AbstractAction) null)
            {
                Action = _border.CollectParallelAction("default")
            }.Start();
        }

        private void SetYellowBorder(SceneObject buttonContainer)
        {
            // The index of the touched container in m_items picks the border state through
            // ItemPattern.
            int number = m_items.Select(x => x.FirstButtonContainer).ToList().IndexOf(buttonContainer);
            string name = string.Format(m_configReader.ItemPattern, number);
            new ActionActivator(Game.FramePulse, (AbstractAction) null)
            {
                Action = _border.CollectParallelAction(name)
            }.Start();
        }

        protected override void ShowIntroScene(MinigameStartParams startParams, BonusLevelResponse response)
        {
        }


        /// <summary>
        /// Yields each prize level, each prize value scaled by PrizeBump.Level + 1 and comma
        /// formatted, the user selection, the level amount, and the levels again with Star given as
        /// 0. With three prizes that is 3 × 3 + 2 = 11 parameters. On the final pick, Star's first
        /// level entry becomes "3final".
        /// </summary>
        private IEnumerable<object> GetParameters(BonusLevelResponse response, bool isFinished)
        {
            foreach (var prize in Prizes)
            {
                if (isFinished && prize.Level == (int)WinType.Star)
                    yield return "3final";
                else
                    yield return prize.Level;
            }
            foreach (var prize in Prizes)
            {
                yield return StringFormater.StringSeparatedByCommaFromNumber(prize.Value * (PrizeBump.Level + 1));
            }
            yield return response.userSelection;
            yield return response.levelAmount;
            foreach (var prize in Prizes)
            {
                yield return prize.Level == (int)WinType.Star ? 0 : prize.Level;
            }
        }

        /// <summary>
        /// Starts the action on the frame pulse right away and keeps its activator so Dispose can
        /// stop it.
        /// </summary>
        private void AddAction(AbstractAction action)
        {
            if (_activators == null)
            {
                _activators = new List<ActionActivator>();
            }
            ActionActivator activator = new ActionActivator(Game.FramePulse, null) { Action = action };
            activator.Start();
            _activators.Add(activator);
        } 

        protected override void OnRoundItemSelected(int selection = -1)
        {
            // Touch is turned off before the base selection logic runs. LaunchSelectedAnimation
            // turns it back on only when its executor run has ended.
            SetRoundTouchable(false);
            base.OnRoundItemSelected(selection);
        }

        private Vector2D GetWorldPosition(SceneObject scene)
        {

            // Sums local positions up the parent chain. The recursion stops at a direct child of
            // m_scene, whose own position is used as is.
            return scene.TransformModel.Position + (scene.Parent == m_scene ? Vector2D.Zero : GetWorldPosition(scene.Parent));
        }
 
        protected override void LaunchSelectedAnimation(int selection, BonusLevelResponse response,
            bool isMinigameFinished = false)
        {
            WinType type = (WinType) response.levelAmount;
            SceneObject iconElement = ReplaceIcon(m_items[selection], winIconeResources[type]);
            var parameters = GetParameters(response, isMinigameFinished).ToArray();
            // The new icon's animation and its type's particle flight run in parallel. The
            // particles start at the icon's world position.
            AbstractIntervalAction[] actions = new AbstractIntervalAction[]{iconElement.CollectParallelAction(string.Empty), ParticlesLauncher[type](GetWorldPosition(iconElement))};
            AddAction(new ParallelInterval(actions));
            if (!isMinigameFinished)
            {
                // A negative level amount is a Bump, which plays the "Bump" executor state instead
                // of "Selection".
                m_executorStates.Execute(Scene, response.levelAmount < 0 ? "Bump" : "Selection", parameters);
            }
            else
            {
                // The "Final" state gets a "DimIcons" action that dims, at that point of the
                // state, every icon not collected by its prize.
                var dictionary = new Dictionary<string, AbstractAction>()
                {
                    {"DimIcons", CreateExecutorAction(() => DimIcons(response.icons))}
                };
                m_executorStates.Execute(Scene, "Final", parameters, dictionary );
            }
            // Subscribed for every pick. The handler removes itself, so each launch re-enables
            // touch exactly once.
            m_executorStates.OnExecuteEnded += m_executorStates_OnExecuteEnded;
            SetRoundTouchable(false);
        }

        private void m_executorStates_OnExecuteEnded(object sender, ExecuteArgs e)
        {
            m_executorStates.OnExecuteEnded -= m_executorStates_OnExecuteEnded;
            SetRoundTouchable(true);
        }

        private void DimIcons(IReadOnlyList<long> icons)
        {
            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();
            for (int i = 0; i < icons.Count; i++)
            {
                WinType iconType = (WinType)icons[i];
                // Chooses the prize each icon type belongs to: Bump gives PrizeBump, Wild gives
                // the first prize, and e.g. Smile (2) gives Prizes[1]. An icon keeps its full look
                // only if that prize holds the item.
                Prize prize = iconType == WinType.Bump ? PrizeBump : iconType == WinType.Wild ? Prizes.First() : Prizes[(int)iconType - 1];
                if (!prize.ContainsItem(m_items[i])) 
                {
                    SceneObject iconObject = ReplaceIcon(m_items[i], dimIconeResources[iconType]);
                    actions.Add(iconObject.CollectParallelAction(string.Empty));
                }
            }
            AddAction(new ParallelInterval(actions));
        }

        /// <summary>
        /// Removes the item's container from its parent and adds a freshly built icon at the
        /// container's position, drawn near the top. The caller animates the returned object.
        /// </summary>
        private SceneObject ReplaceIcon(RoundItem item, SceneResource resource)
        {
            SceneObject iconObject = _builder.BuildSceneObject<SceneObject>("root", resource);
            SceneObject container = item.Container as SceneObject;
            iconObject.DrawOrder = int.MaxValue - 100;
            iconObject.TransformModel.Position = container.TransformModel.Position;
            SceneObject parent = container.Parent;
            parent.RemoveChild(container);
            parent.AddChild(iconObject);
            return iconObject;
        }



        protected override void FillUpPrizes(int selection, BonusLevelResponse response)
        {
            // A Wild pick counts toward every prize. Otherwise only one prize gets the item, e.g.
            // Lips (4) goes to Prizes[3].
            WinType number = (WinType)response.levelAmount;
            if (number == WinType.Wild)
            {
                Prizes.ForEach(x => x.AddItem(m_items[selection], selection));
                return;
            }
            (number == WinType.Bump ? PrizeBump : Prizes[(Int32)number - 1]).AddItem(m_items[selection], selection);
        }



        /// <summary>
        /// Rebuilds one response per earlier pick by pairing RESTORE_CHOISES[i] with
        /// RESTORE_ICONS[i]. The length of the icons list sets the count, so the choices list must
        /// be at least as long.
        /// </summary>
        protected override Queue<BonusLevelResponse> CreateRestoreQueue(BonusLevelResponse bonusMessage)
        {
            var selections = bonusMessage.GetAdditionalValueList<int>("RESTORE_CHOISES");
            var icons = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
            var queue = new Queue<BonusLevelResponse>(icons.Count);
            for (int i = 0; i < icons.Count; i++)
            {
                var item = new BonusLevelResponse
                {
                    userSelection = selections[i],
                    levelAmount = icons[i]
                };
                queue.Enqueue(item);
            }
            return queue;
        }

        /// <summary>
        /// Detaches the touch handlers added in Create and stops every running activator before the
        /// per-type tables and PrizeBump are released.
        /// </summary>
        public override void Dispose()
        {
            foreach (var item in m_items)
            {
                (item.FirstButtonContainer as SceneObject).TouchEvent -= OnItemTouchEvent;
            }
            if (_activators != null)
            {
                foreach (var activator in _activators)
                {
                    activator.Stop();
                }
                _activators.Clear();
                _activators = null;
            }
            if (winIconeResources != null)
            {
                winIconeResources.Clear();
                winIconeResources = null;
            }
            if (dimIconeResources != null)
            {
                dimIconeResources.Clear();
                dimIconeResources = null;
            }
            if (ParticlesLauncher != null)
            {
                ParticlesLauncher.Clear();
                ParticlesLauncher = null;
            }
            _border = null;
            _builder = null;
            PrizeBump.Dispose();
            base.Dispose();
        }
    }
}
