/*
 * Runs a pick-a-hat bonus round over eighteen hat buttons, where each reveal moves a stick to a
 * hat, lifts the hat and shows a rabbit sprite with its amount text. Create builds the scene,
 * wires every button to OnItemSelected, creates the sound manager and dust particles, and preloads
 * the tweens plus one circle scene and one spark scene. Start launches the dust and music and, for
 * a restored round, replays earlier picks through RestoreResults. The host answers each pick
 * through ShowResult, which builds the reveal with ShowItem and queues it with AddActivatorsSet;
 * ToNextAction starts the next queued set when one finishes. Depending on how many icons the
 * response holds, a reveal also adds white borders (two) or purple borders and AnimationFinished
 * (any other count except one); Destroy stops every activator and disposes the sound manager and
 * the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics.Effects;
using Evtero.Resource.Scene.V1;
using Evtero.Scene.V1;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Scene.V1.Widgets;
using Evtero.Scene.V2;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Size = Evtero.Size;
using ParticleSceneObject = Evtero.Scene.V1.ParticleSceneObject;
using StringFormater = ZALVETIA.Machines.StringFormater;
using XLog;

namespace ZALVETIA.Machines.Minigame.MiniGame9
{
    /// <summary>
    /// All round state lives in instance fields and Destroy sets m_scene to null, so members that
    /// use Scene or m_scene throw NullReferenceException if called after Destroy.
    /// </summary>
    class SubGame1 : MiniGame.ISubGame9
    {

        #region MiniGame.ISubGame9 implementation

        /// <summary>
        /// Activator sets waiting behind the one now playing; AddActivatorsSet fills it and
        /// ToNextAction drains it one set at a time. The capacity of 4 is only an initial size.
        /// </summary>
        private readonly Queue<ActionActivator[]> m_activatorsSetQueue = new Queue<ActionActivator[]>(4);
        /// <summary>
        /// Button indices replayed by RestoreResults; its completion handler re-enables only the
        /// buttons not in this list.
        /// </summary>
        private readonly List<int> m_buttonsSelected = new List<int>();

        /// <summary>
        /// Runs both dust particle systems in parallel; built in Create, started in Start and
        /// stopped in Destroy.
        /// </summary>
        private ActionActivator m_dustActvtr;
        /// <summary>
        /// Prefix for every asset path of this round, e.g. Path + "scene.object" gives
        /// "bonus/round1/scene.object".
        /// </summary>
        private const string Path = "bonus/round1/";

        /// <summary>
        /// Button ids are 1-based: index n in m_buttons matches "hat{n+1}.button", so index 0 is
        /// "hat1.button".
        /// </summary>
        private const string BUTTON_PATTERN = "hat{0}.button";
        /// <summary>
        /// Filled with the position of the amount in m_values plus one; see GetIndexOfRabbit and
        /// ShowItem.
        /// </summary>
        private const string RABBIT_SPRITE_NAME = "_i_rabbit{0}.spr";
        private const string RABBIT_FEET_SPRITE_NAME = "_i_rabbit{0}_feet.spr";
        private const string RABBIT_PLACEHOLDER = "hat{0}.placeholder";
        private const string TEXT_PATTERN = "hat{0}.text";
        private const string RABBIT_FEET_PLACEHOLDER = "small_hat{0}.placeholder";
        private const string RABBIT_BORDER_WHITE = "_i_borderwhite.spr";
        private const string RABBIT_BORDER_FEET_WHITE = "_i_borderlapiwhite.spr";
        private const string RABBIT_BORDER_PURPLE = "_i_borderpurple.spr";
        private const string RABBIT_BORDER_FEET_PURPLE = "_i_borderlapipurple.spr";
        private const string RABBIT_BORDER_PURPLE_REVERSE = "_i_borderpurplereverse.spr";
        private const string RABBIT_BORDER_FEET_PURPLE_REVERSE = "_i_borderlapipurplereverse.spr";
        /// <summary>
        /// Number of hat buttons; sizes m_buttons and bounds the loop that re-enables buttons after
        /// a restore.
        /// </summary>
        private const int buttonsLenght = 18;

        /// <summary>
        /// Non-null only from Create of a restored round until RestoreResults finishes; while set,
        /// ShowItem takes its amount from m_restoreValue instead of response.amount.
        /// </summary>
        private BonusLevelResponse m_restoreResponse;
        /// <summary>
        /// Amounts whose positions choose the rabbit sprite; GetIndexOfRabbit searches it.
        /// </summary>
        private List<int> m_values;
        private List<int> m_restoreValues;
        /// <summary>
        /// True only while RestoreResults builds its reveals; ShowResult passes it to
        /// AddActivatorsSet as the force-start flag.
        /// </summary>
        private bool m_restore;
        /// <summary>
        /// Activators started at once, outside the queue; Destroy stops them and sets the list to
        /// null.
        /// </summary>
        private List<ActionActivator> m_activators;
        /// <summary>
        /// Set currently playing through the queue path; null means the next added set may start
        /// immediately.
        /// </summary>
        private ActionActivator[] m_currActivatorsSet;
        private ActionActivator m_restoreActivator;
        private IContentManager m_roundContentManager;
        private SlotsGame m_game;
        private ISoundManager _mManager;

        private Animation m_rabbit;
        private Animation m_resultText;
        private Animation m_stick;
        private Animation m_hat;
        private Animation m_shinig;
        private SceneObject m_stickObj;
        /// <summary>
        /// Every sprite made by BuildSprite, created lazily by IsBorderContainerEmpty; the default
        /// reveal case fades out what it already holds.
        /// </summary>
        private List<SceneObject> m_borderContiner;
        /// <summary>
        /// Stick position read once in Create; every reveal moves the stick from here to the hat
        /// and back.
        /// </summary>
        private Vector2D m_startPosition;
        /// <summary>
        /// Amount for the pick RestoreResults is building; set before each ShowItem call.
        /// </summary>
        private int m_restoreValue;
        /// <summary>
        /// Divisor applied to each amount before it is shown as text.
        /// </summary>
        private int m_coefficent;
        private Button[] m_buttons;
        private SceneObject m_scene;
        /// <summary>
        /// Prebuilt circle scene for the first reveal only; ShowItem takes it once and builds fresh
        /// copies afterwards, because BuildAnimation disposes the scene it animates.
        /// </summary>
        private SceneObject m_circleScene;
        /// <summary>
        /// Prebuilt spark scene, consumed by the first ShowItem call in the same way as
        /// m_circleScene.
        /// </summary>
        private SceneObject m_sparkScene;
        static readonly Logger Log = LogManager.Default.GetLogger(typeof(SubGame1).Name);

        /// <summary>
        /// Occurs when item selected.
        /// </summary>
        public event EventHandler<MiniGame.ItemSelectedEventArgs> ItemSelected;

        /// <summary>
        /// Occurs when animation transition.
        /// </summary>
        public event EventHandler AnimationTransition;


        public event EventHandler AnimationFinished;

        public SceneObject Scene
        {
            get { return m_scene; }
        }

        public string ContentPath
        {
            get { return Path; }
        }

        public ISoundManager Manager
        {
            get { return _mManager; }
        }


        /// <summary>
        /// Create this subgame instance from specified parameters.
        /// </summary>
        /// <param name="game">Game.</param>
        /// <param name="contentManager">Content manager.</param>
        /// <param name="response">Response.</param>
        /// <param name="startParams">parameters</param>
        public void Create(SlotsGame game, IContentManager contentManager, BonusLevelResponse response, MinigameStartParams startParams, int coefficent)
        {
            m_coefficent = coefficent;
            m_values = new List<int>();
            // A fresh round takes amounts from response.values; a restored one prefers the
            // RESTORE_ICONS list and falls back to values when that list is absent.
            if (!startParams.IsRestored)
            {
                m_values = response.values;
            }
            else
            {
                m_values = response.GetAdditionalValueList<int>("RESTORE_ICONS") ??
                           response.values;
                // Keeping the response is what makes Start call RestoreResults.
                m_restoreResponse = response;
            }

            m_activators = new List<ActionActivator>(5);

            var sceneRes = contentManager.Load<SceneResource>(Path + "scene.object");
            var builder = new SceneBuilder();
            m_scene = builder.BuildScene(game, contentManager, sceneRes);
            m_scene.Children[0].TransformModel.Origin = new Vector2D(0f, 0f);

            // buttons initialize


            m_buttons = new Button[buttonsLenght];

            for (int n = 0; n < buttonsLenght; n++)
            {
                // Index n reads the button with id "hat{n+1}.button".
                Button button = m_scene.FindById<Button>(string.Format(BUTTON_PATTERN, n + 1));
                m_buttons[n] = button;
                // Copy of the loop variable: a for-loop variable is shared by all iterations, so
                // capturing n directly would make every button report index 18.
                int currentIndex = n;
                Shared.Utils.BuildButton(button, () => OnItemSelected(currentIndex), true);
            }
            m_roundContentManager = contentManager;
            m_game = game;

            m_stickObj = m_scene.FindById<SceneObject>("stick.sprite");
            // Saved before any movement so every stick tween starts and ends at the same point.
            m_startPosition = m_stickObj.TransformModel.Position;
            // Maximum draw order keeps the stick drawn above objects with lower orders, including
            // the hats it moves over.
            m_stickObj.DrawOrder = int.MaxValue;

            //создание менеджера звука
            _mManager = null;
            // Destroy disposes this manager and sets it to null, which is why later callbacks
            // check it before playing sounds.
            _mManager = BaseSoundManager.Manager(game, StateType.Bonus, new PackageInfo("game9_common.zip", "bonus/round1"));

            var dust1 = new ParticleSceneObject(game, contentManager, Path + "dust.pex");
            var dust1Placeholder = m_scene.FindById<SceneObject>("dust1.placeholder");
            dust1Placeholder.DrawOrder = int.MaxValue;
            dust1Placeholder.AddChild(dust1);
            dust1.Initialize();
            // The emitter is offset from the particle object, e.g. a 50x30 object gives (0, -30)
            // here and (-100, -30) for dust2, which also shifts left by twice its width.
            dust1.ParticleSystem.EmitterPosition = new Vector2D(0, -dust1.Size.Height);

            var dust2 = new ParticleSceneObject(game, contentManager, Path + "dust.pex");
            var dust2Placeholder = m_scene.FindById<SceneObject>("dust2.placeholder");
            dust2Placeholder.DrawOrder = int.MaxValue;
            dust2Placeholder.AddChild(dust2);
            dust2.Initialize();
            dust2.ParticleSystem.EmitterPosition = new Vector2D(-dust2.Size.Width * 2.0f, -dust2.Size.Height);

            // Both dust systems form one parallel action on the game frame pulse; it is only
            // started in Start.
            m_dustActvtr = new ActionActivator(game.FramePulse, new ParallelInterval(new ParticlesAction(dust1.ParticleSystem),
                new ParticlesAction(dust2.ParticleSystem)));

            // Each tween file yields an array and only its first animation is used; First throws
            // InvalidOperationException if the array is empty.
            m_stick = contentManager.Load<Animation[]>(Path + "stick_img.tween").First();
            m_resultText = contentManager.Load<Animation[]>(Path + "result_text.tween").First();
            m_rabbit = contentManager.Load<Animation[]>(Path + "rabbit.tween").First();
            m_hat = contentManager.Load<Animation[]>(Path + "hat.tween").First();
            m_shinig = contentManager.Load<Animation[]>(Path + "shining.tween").First();

            var circleBuilder = new SceneBuilder();
            // Built now so the first reveal need not load and build it at pick time.
            m_circleScene = circleBuilder.BuildScene(game, contentManager, contentManager.Load<SceneResource>(Path + "circle/circle.object"));

            var sparkBuilder = new SceneBuilder();
            m_sparkScene = sparkBuilder.BuildScene(game, contentManager, contentManager.Load<SceneResource>(Path + "sparks/scene.object"));
        }

        /// <summary>
        /// Gathers the actions of every SceneObject found in scene, casting each to
        /// AbstractIntervalAction, and runs them all in parallel. When they finish, the scene is
        /// removed from placeholder and disposed recursively, so one scene can back only one
        /// animation.
        /// </summary>
        private AbstractIntervalAction BuildAnimation(SceneObject placeholder, SceneObject scene)
        {
            List<KeyValuePair<string, AbstractIntervalAction>> actions = new List<KeyValuePair<string, AbstractIntervalAction>>();
            List<AbstractIntervalAction> parall = new List<AbstractIntervalAction>();
            foreach (var sObjs in scene.FindByType<SceneObject>())
            {
                foreach (var pair in sObjs.Actions)
                {
                    actions.Add(new KeyValuePair<string, AbstractIntervalAction>(pair.Key, (AbstractIntervalAction)pair.Value));
                }

            }
            // Only the actions are used; the collected keys are dropped here.
            parall.AddRange(from av_pair in actions select av_pair.Value);
            var anim = new ParallelInterval(parall);

            // Disposal happens at Done, so the returned action must actually run to completion for
            // the scene to be freed.
            anim.Done += () => placeholder.RemoveChild(scene, ComponentRemoveMode.DisposeRecursively);
            return anim;
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            // Dust and music start before AnimationTransition is raised; the restore replay is
            // built last.
            m_dustActvtr.Start();
            _mManager.Play("bg_music", true, false);
            AnimationTransition(this, EventArgs.Empty);

            if (m_restoreResponse != null)
            {
                RestoreResults();
            }
        }

        /// <summary>
        /// Destroys this instance.
        /// </summary>
        public void Destroy()
        {
            // Every activator is stopped before the scene they animate is disposed at the end.
            foreach (var queuedSet in m_activatorsSetQueue)
            {
                foreach (var activator in queuedSet)
                {
                    activator.Stop();
                }
            }
            m_activatorsSetQueue.Clear();

            if (m_activators != null)
            {
                foreach (var activator in m_activators)
                {
                    activator.Stop();
                }

                // Nulling lets AddActivatorsSet create a new list on a later forced add.
                m_activators = null;
            }

            if (m_currActivatorsSet != null)
            {
                foreach (var activator in m_currActivatorsSet)
                {
                    activator.Stop();
                }
                m_currActivatorsSet = null;
            }

            if (_mManager != null)
            {
                _mManager.Dispose();
                _mManager = null;
            }

            if (m_dustActvtr != null)
            {
                m_dustActvtr.Stop();
            }

            if (m_restoreActivator != null)
            {
                m_restoreActivator.Stop();
                m_restoreActivator = null;
            }

            // Scene is disposed last; m_scene is null afterwards.
            m_scene.Dispose();
            m_scene = null;
        }

        #endregion

        /// <summary>
        /// Restores the results.
        /// </summary>
        private void RestoreResults()
        {
            // icons holds previously picked button indices, 0-based like m_buttons; without them
            // the restore is dropped and the round continues unrestored.
            var resultInd = m_restoreResponse.icons;
            if (resultInd == null)
            {
                m_restoreResponse = null;
                return;
            }

            // values must have at least as many entries as icons; entry i is the amount shown for
            // pick i.
            m_restoreValues = m_restoreResponse.values;
            m_restore = true;
            List<AbstractIntervalAction> result = new List<AbstractIntervalAction>();
            for (int i = 0; i < resultInd.Count; i++)
            {
                // Set before ShowItem because ShowItem copies it into its local amount at once,
                // while m_restoreResponse is still non-null.
                m_restoreValue = m_restoreValues[i];
                m_buttonsSelected.Add((int)resultInd[i]);
                var actionShow = ShowItem(m_restoreResponse, (int)resultInd[i]);

                actionShow.Beginning += () =>
                {
                    // _mManager is null after Destroy, so the sound call is guarded.
                    if (_mManager != null)
                    {
                        _mManager.Play("item_win", false, false);
                    }
                };

                result.Add(actionShow);

            }

            // Restored picks replay one after another, with every button disabled while they run.
            var sequenceRestore = new SequenceInterval(result);
            sequenceRestore.Beginning += () => EnableControls(false);
            // Afterwards only hats not already picked become touchable again, e.g. restored picks
            // 2 and 7 leave buttons 2 and 7 disabled.
            sequenceRestore.Done += () =>
            {
                for (int i = 0; i < buttonsLenght; i++)
                {
                    if (!m_buttonsSelected.Contains(i))
                    {
                        m_buttons[i].IsTouchable = true;
                    }
                }
            };

            // Cleared before the activator starts: each ShowItem call has already captured its
            // amount, and later ShowResult calls must use response.amount and the queue.
            m_restore = false;
            m_restoreResponse = null;
            // Runs outside the ShowResult queue; Destroy stops it separately.
            m_restoreActivator = new ActionActivator(m_game.FramePulse, sequenceRestore);
            m_restoreActivator.Start();
        }

        /// <summary>
        /// Finds index of rabbit with desired multiplier.
        /// </summary>
        /// <returns>The rabbit index.</returns>
        /// <param name="count">Multiplier.</param>
        private int GetIndexOfRabbit(int count)
        {
            // Returns the first position whose amount equals count, e.g. m_values [10, 50, 100]
            // with count 50 gives 1, which ShowItem turns into "_i_rabbit2.spr". When nothing
            // matches it returns -1, giving sprite number 0.
            for (int i = 0; i < m_values.Count; i++)
            {
                if (m_values[i] == count)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns 1-based positions of the entries of icons equal to count, ready for
        /// "hat{0}.placeholder" ids, e.g. icons [5, 3, 5, 5] with count 5 gives [1, 3, 4]. The
        /// capacity of 3 is only a starting size.
        /// </summary>
        private List<int> GetIndexOfWin(IList<long> icons, int count)
        {
            List<int> list = new List<int>(3);
            for (int i = 0; i < icons.Count; i++)
            {
                if ((int)icons[i] == count)
                {
                    list.Add(i + 1);
                }
            }
            return list;
        }

        /// <summary>
        /// Shows the result.
        /// </summary>
        /// <param name="response">Parameters response.</param>
        public void ShowResult(BonusLevelResponse response, int localSelection)
        {
            // Builds the reveal for localSelection and hands it to AddActivatorsSet, so a reveal
            // requested while another is playing waits in the queue.
            var sequence = ShowItem(response, localSelection);
            sequence.Beginning += () =>
                {
                    if (_mManager != null)
                    {
                        _mManager.Play("item_win", false, false);
                    }
                };

            AddActivatorsSet(new[] { new ActionActivator(m_game.FramePulse, sequence) }, m_restore);
        }

        /// <summary>
        /// Builds, without starting, the reveal action for one hat. The rabbit, feet and border
        /// sprites are added to the scene right away but stay hidden until their actions begin, so
        /// calling this twice for one hat adds duplicate sprites.
        /// </summary>
        private AbstractIntervalAction ShowItem(BonusLevelResponse response, int localSelection)
        {
            int amount;
            // Outside a restore the amount comes from the server response; during a restore it
            // comes from the per-pick value set by RestoreResults.
            if (m_restoreResponse == null)
            {
                amount = (int)response.amount;
            }
            else
            {
                amount = m_restoreValue;
            }

            var rabbitoutline = GetIndexOfRabbit(amount);
            var placeholder = m_scene.FindById<SceneObject>(string.Format(BUTTON_PATTERN, localSelection + 1));

            // Stick target near the hat, e.g. a placeholder at (100, 200) sized 120x80 gives (200,
            // 160).
            Vector2D pointA = new Vector2D(placeholder.TransformModel.Position.X + placeholder.Size.Width / 1.2f,
                                        placeholder.TransformModel.Position.Y - placeholder.Size.Height / 2.0f);

            var stickMoveTo = new InterpolateIntervalAction<Vector2D>().
                                    WithParameters(125f, m_startPosition, pointA, Vector2D.LinearInterpolation);

            stickMoveTo.ValueChange += v => m_stickObj.TransformModel.Position = v;
            // Square-root easing moves fast first and slows near the end: at t = 0.25 the stick
            // has covered half the distance.
            stickMoveTo.TimeFunction = t => (float)Math.Sqrt(t);

            var stickToPlaceFeet = BuildAction(m_stickObj, m_stick);

            var hatHideAnim = BuildAction(placeholder, m_hat);
            var circleScene = m_circleScene ?? new SceneBuilder().BuildScene(m_game, m_roundContentManager, m_roundContentManager.Load<SceneResource>(Path + "circle/circle.object"));
            // Cleared so only the first reveal uses the prebuilt scene; later reveals build their
            // own.
            m_circleScene = null;
            placeholder.AddChild(circleScene);

            var circleAnim = BuildAnimation(placeholder, circleScene);

            var smallHatPlaceholder = m_scene.FindById<SceneObject>(string.Format("small_hat{0}.placeholder", localSelection + 1));
            var rabbitFeetSprite = new SpriteSceneObject(m_game, m_roundContentManager) { SpriteName = Path + string.Format(RABBIT_FEET_SPRITE_NAME, rabbitoutline + 1) };
            rabbitFeetSprite.Initialize();
            // The feet stay hidden until the rabbit animation ends.
            rabbitFeetSprite.Visible = false;
            smallHatPlaceholder.AddChild(rabbitFeetSprite);

            var hatPlaceholder = m_scene.FindById<SceneObject>(string.Format("hat{0}.placeholder", localSelection + 1));
            var rabbitSprite = new SpriteSceneObject(m_game, m_roundContentManager) { SpriteName = Path + string.Format(RABBIT_SPRITE_NAME, rabbitoutline + 1) };
            // The mask effect applies only while the rabbit animation plays; its Done handler
            // removes it.
            rabbitSprite.RenderStates.Effect = new Mask(m_scene.RenderSupport);
            rabbitSprite.Initialize();
            rabbitSprite.Visible = false;
            hatPlaceholder.AddChild(rabbitSprite);

            var rabbitFeetVisibleToTrue = BuildAction(rabbitSprite, m_rabbit);
            rabbitFeetVisibleToTrue.Beginning += () => rabbitSprite.Visible = true;
            rabbitFeetVisibleToTrue.Done += () =>
                                                    {
rabbitFeetSprite.Visible = true;
rabbitSprite.RenderStates.Effect = null;
                                                    };
            var sparkScene = m_sparkScene ?? new SceneBuilder().BuildScene(m_game, m_roundContentManager, m_roundContentManager.Load<SceneResource>(Path + "sparks/scene.object"));
            m_sparkScene = null;
            rabbitSprite.AddChild(sparkScene);

            var sparkAnim = BuildAnimation(rabbitSprite, sparkScene);

            var bitmapText = m_scene.FindById<BitmapTextSceneObject>(string.Format("hat{0}.text", localSelection + 1));
            var showRabbitResult = BuildAction(bitmapText, m_resultText);
            showRabbitResult.Beginning += () => 
            {
                // Integer division, e.g. amount 500 with coefficient 100 shows "5" and 250 with
                // 100 shows "2"; a coefficient of 0 throws DivideByZeroException when this action
                // begins.
                bitmapText.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(amount / m_coefficent); 
            }; 

            var stickMoveAway = new InterpolateIntervalAction<Vector2D>().
                                    WithParameters(125f, pointA, m_startPosition, Vector2D.LinearInterpolation);

            stickMoveAway.ValueChange += v => m_stickObj.TransformModel.Position = v;
            stickMoveAway.TimeFunction = t => (float)Math.Sqrt(t);
            // Base order: stick moves in, stick animation, then hat, circle, rabbit, text, sparks
            // and stick return all at once.
            AbstractIntervalAction sequence = new SequenceInterval(stickMoveTo,
                                                                          stickToPlaceFeet,
                                                                          new ParallelInterval(hatHideAnim,
                                                                                               circleAnim, rabbitFeetVisibleToTrue, showRabbitResult, sparkAnim, stickMoveAway));




            // Responses carrying RESTORE_ICONS skip the border steps, and because ToNextAction is
            // attached only inside this branch, they do not advance the queue when done.
            if (response.GetAdditionalValueList<int>("RESTORE_ICONS") == null)
            {
                int numberOfSelections = response.icons.Count;
                // The number of icons in the response selects whether borders are added.
                switch (numberOfSelections)
                {
                    case 1:
                        sequence = new SequenceInterval(stickMoveTo,
                                                       stickToPlaceFeet,
                                                       new ParallelInterval(hatHideAnim,
                                                                            circleAnim,
                                                                            rabbitFeetVisibleToTrue,
                                                                            showRabbitResult,
                                                                            sparkAnim, stickMoveAway));
                        break;
                    case 2:
                        // border white
                        IsBorderContainerEmpty();
                        List<AbstractIntervalAction> borders = new List<AbstractIntervalAction>();
                        // The two hats listed first in icons each get a white border and a white
                        // feet border, made visible as their shining action begins and played
                        // together as a final parallel step.
                        for (int k = 0; k < 2; k++)
                        {
                            var wtRabbitHolder = m_scene.FindById<SceneObject>(string.Format("hat{0}.placeholder", response.icons[k] + 1));
                            var wtRabbitBorder = BuildSprite(RABBIT_BORDER_WHITE, wtRabbitHolder);
                            var borderShowRabbitResult = BuildAction(wtRabbitBorder, m_shinig);

                            borderShowRabbitResult.Beginning += () =>
                            {
                                wtRabbitBorder.Visible = true;
                            };
                            borders.Add(borderShowRabbitResult);

                            var wtRabbitHolderFeet = m_scene.FindById<SceneObject>(string.Format("small_hat{0}.placeholder", response.icons[k] + 1));
                            var wtRabbitBorderFeet = BuildSprite(RABBIT_BORDER_FEET_WHITE, wtRabbitHolderFeet);
                            var borderFeetShowRabbitResult = BuildAction(wtRabbitBorderFeet, m_shinig);

                            borderFeetShowRabbitResult.Beginning += () =>
                            {
                                wtRabbitBorderFeet.Visible = true;
                            };

                            borders.Add(borderFeetShowRabbitResult);
                        }


                        sequence = new SequenceInterval(stickMoveTo,
                                                        stickToPlaceFeet,
                                                        new ParallelInterval(hatHideAnim,
                                                                             circleAnim,
                                                                             rabbitFeetVisibleToTrue,
                                                                             showRabbitResult,
                                                                        sparkAnim, stickMoveAway),
                                                                        new ParallelInterval(borders));
                        break;
                    default:
                        IsBorderContainerEmpty();

                        List<AbstractIntervalAction> borderDisappears = null;

                        // Borders recorded so far fade out only when more than one exists; the
                        // purple borders built below are added later, so they are not included.
                        if (m_borderContiner.Count > 1)
                        {
                            var borderDisappear = m_roundContentManager.Load<Animation[]>(Path + "border_disappear.tween").First();
                            borderDisappears = new List<AbstractIntervalAction>();
                            foreach (var border in m_borderContiner)
                            {
                                borderDisappears.Add(BuildAction(border, borderDisappear));
                            }
                        }

                        var plyEndWin = new List<AbstractIntervalAction>();

                        //play end win
                        rabbitFeetVisibleToTrue.Done += () =>
                                                            {
                            if (_mManager != null)
                            {
                                _mManager.Play("end_win", false, false);
                            }
                                                            };

                        // Needs at least three matches: reading rabbitIndex[k] for k up to 2
                        // throws ArgumentOutOfRangeException otherwise.
                        var rabbitIndex = GetIndexOfWin(response.icons, amount);
                        var borderShinings = new List<AbstractIntervalAction>();
                        // Each matching hat gets four purple sprites; only the reversed ones run
                        // the shining tween, while the plain ones are just made visible at the
                        // same moment.
                        for (int k = 0; k < 3; k++)
                        {
                            var rabbitWithRedBorder = m_scene.FindById<SceneObject>(string.Format("hat{0}.placeholder", rabbitIndex[k]));
                            var redBorder = BuildSprite(RABBIT_BORDER_PURPLE, rabbitWithRedBorder);
                            var rabbitWithRedBorderSmallHat = m_scene.FindById<SceneObject>(string.Format("small_hat{0}.placeholder", rabbitIndex[k]));
                            var redBorderFeet = BuildSprite(RABBIT_BORDER_FEET_PURPLE, rabbitWithRedBorderSmallHat);
                            rabbitWithRedBorder = m_scene.FindById<SceneObject>(string.Format("hat{0}.placeholder", rabbitIndex[k]));
                            var revRedBorder = BuildSprite(RABBIT_BORDER_PURPLE_REVERSE, rabbitWithRedBorder);
                            var borderBlink = BuildAction(revRedBorder, m_shinig);

                            borderBlink.Beginning += () =>
                            {
                                redBorder.Visible = true;
                                revRedBorder.Visible = true;
                            };


                            borderShinings.Add(borderBlink);

                            rabbitWithRedBorderSmallHat = m_scene.FindById<SceneObject>(string.Format("small_hat{0}.placeholder", rabbitIndex[k]));
                            var revRedBorderFeet = BuildSprite(RABBIT_BORDER_FEET_PURPLE_REVERSE, rabbitWithRedBorderSmallHat);
                            var borderFeetBlink = BuildAction(revRedBorderFeet, m_shinig);

                            borderFeetBlink.Beginning += () =>
                            {
                                redBorderFeet.Visible = true;
                                revRedBorderFeet.Visible = true;
                            };

                            borderShinings.Add(borderFeetBlink);
                        }

                        if (borderDisappears != null)
                        {
                            sequence = new SequenceInterval(stickMoveTo,
                                                       stickToPlaceFeet,
                                                       new ParallelInterval(hatHideAnim,
                                                                            circleAnim,
                                                                            rabbitFeetVisibleToTrue,
                                                                            showRabbitResult,
                                                                            sparkAnim, stickMoveAway),
                                                                            new ParallelInterval(borderDisappears),
                                                                            new ParallelInterval(borderShinings));
                        }
                        else
                        {
                            sequence = new SequenceInterval(stickMoveTo,
                                                       stickToPlaceFeet,
                                                       new ParallelInterval(hatHideAnim,
                                                                            circleAnim,
                                                                            rabbitFeetVisibleToTrue,
                                                                            showRabbitResult,
                                                                            sparkAnim, stickMoveAway),
                                                                            new ParallelInterval(borderShinings));
                        }


                        // Only this case raises AnimationFinished, after the purple borders
                        // finish.
                        sequence.Done += () => AnimationFinished(this, EventArgs.Empty);

                        break;

                }

                // Each non-restore reveal hands control to the next queued set when it ends.
                sequence.Done += ToNextAction;
            }
            return sequence;
        }

        /// <summary>
        /// Rollbacks the selection changes.
        /// </summary>
        /// <param name="userSelection">User selection.</param>
        /// <param name="localSelection">Local selection.</param>
        public void RollbackSelectionChanges(int userSelection, int localSelection)
        {
            // Equal indices change nothing; otherwise userSelection becomes untouchable and
            // localSelection touchable again.
            if (userSelection != localSelection)
            {
                m_buttons[userSelection].IsTouchable = false;
                m_buttons[localSelection].IsTouchable = true;
            }
        }

        /// <summary>
        /// Sets touchability of every button at once, picked or not.
        /// </summary>
        protected virtual void EnableControls(bool enable)
        {
            foreach (Button button in m_buttons)
            {
                button.IsTouchable = enable;
            }
        }

        /// <summary>
        /// Forced sets start immediately and are kept in m_activators only so Destroy can stop
        /// them; others go through the one-at-a-time queue.
        /// </summary>
        private void AddActivatorsSet(ActionActivator[] activatorsSet, bool forceActivatorStart = false)
        {
            if (forceActivatorStart)
            {
                if (m_activators == null)
                {
                    m_activators = new List<ActionActivator>(4);
                }

                foreach (var activator in activatorsSet)
                {
                    m_activators.Add(activator);
                    activator.Start();
                }
            }
            else
            {
                // Queues whenever anything is waiting or playing, so a new set never overtakes
                // earlier ones.
                if (m_activatorsSetQueue.Count > 0 || m_currActivatorsSet != null)
                {
                    m_activatorsSetQueue.Enqueue(activatorsSet);
                }
                else
                {
                    m_currActivatorsSet = activatorsSet;
                    foreach (var activator in activatorsSet)
                    {
                        activator.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Attached to each queued reveal's Done; clears the current set, then starts the next
        /// queued set or leaves the queue idle so the next added set starts at once.
        /// </summary>
        private void ToNextAction()
        {
            m_currActivatorsSet = null;

            if (m_activatorsSetQueue.Count > 0)
            {
                var currActivatorsSet = m_activatorsSetQueue.Dequeue();
                m_currActivatorsSet = currActivatorsSet;

                foreach (var activator in currActivatorsSet)
                {
                    activator.Start();
                }
            }
        }

        private void OnItemSelected(int index)
        {
            Log.Debug("SubGame1.OnItemSelected: " + index);
            // Disabled before the event is raised so further taps on this button cannot select it
            // again.
            m_buttons[index].IsTouchable = false;

            if (ItemSelected != null)
            {
                ItemSelected(this, new MiniGame.ItemSelectedEventArgs(index));
            }
        }

        /// <summary>
        /// Lazily creates m_borderContiner; it must run before BuildSprite, which adds to the list.
        /// </summary>
        private void IsBorderContainerEmpty()
        {
            if (m_borderContiner == null)
            {
                m_borderContiner = new List<SceneObject>();
            }
        }

        private SpriteSceneObject BuildSprite(string nameSprite, SceneObject placeholder)
        {
            // Builds a hidden sprite centred in placeholder: e.g. a 120x80 placeholder and a
            // 100x60 frame give position (60, 40) and origin (50, 30).
            SpriteSceneObject borderFeetSprite = new SpriteSceneObject(m_game, m_roundContentManager) { SpriteName = Path + nameSprite };
            borderFeetSprite.Initialize();
            borderFeetSprite.Visible = false;
            // Draw order -1 places the border behind siblings with higher orders.
            borderFeetSprite.DrawOrder = -1;
            Size size = borderFeetSprite.SpriteRenderer.SpriteFrameSheet.FrameArray[borderFeetSprite.SpriteRenderer.Frame].Dimension;
            borderFeetSprite.TransformModel.Origin = new Vector2D(size.Width / 2.0f, size.Height / 2.0f);
            borderFeetSprite.TransformModel.Position = new Vector2D(placeholder.Size.Width / 2.0f, placeholder.Size.Height / 2.0f);
            // Registered so a later reveal can fade it out.
            m_borderContiner.Add(borderFeetSprite);
            placeholder.AddChild(borderFeetSprite);
            return borderFeetSprite;
        }

        private AbstractIntervalAction BuildAction(SceneObject targetScObj, Animation targetAnimation)
        {
            // Uses Scene.Game, so it needs the scene that Destroy disposes.
            return Shared.Utils.BuildAction(targetScObj, targetAnimation, new ActionBuilder(), Scene.Game);
        }
    }
}
