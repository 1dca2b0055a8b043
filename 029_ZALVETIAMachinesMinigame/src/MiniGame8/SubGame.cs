/*
 * Runs the photo-picking round. It builds the round scene, reads optional overrides from a
 * packaged map.xml, and wires 15 photo buttons to report picks through ItemSelected. Server
 * results arrive through the public ShowResult, which updates the running total and fail count,
 * plays a sound and animates one pick. On the finishing response it then reveals every unpicked
 * slot in sequence and raises AnimationFinished. Create must run before Start; a restored session
 * keeps its response in Create and replays it in Start. ControlsEnabled is raised whenever picks
 * should be allowed again.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Input;
using Evtero.Resource.Scene.V1;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Scene.V1.Widgets;
using Evtero.Scene.V2;
using Evtero.Xml;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Minigame.MiniGame8
{
    public class SubGame
    {
        /// <summary>
        /// Number of photo buttons; scene ids are 1-based, so they run from foto1 to foto15.
        /// </summary>
        private const int FotosCount = 15;
		private const string Path = "bonus/round0/";
        /// <summary>
        /// Sprite ids drawn at random: 1 to 11 for wins and 12 to 16 for fails, each mapping to a
        /// _i_{id}.spr sprite.
        /// </summary>
        private readonly int[] winPhotoIndexes = new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        private readonly int[] failPhotoIndexes = { 12, 13, 14, 15, 16 };
        private readonly Random randomIcon = new Random();
        /// <summary>
        /// Name/value pairs from the scatter section of map.xml; empty when the package has no map.
        /// </summary>
        protected Dictionary<string, string> m_scatterMap = new Dictionary<string, string>();

        private ISoundManager m_soundManager;
        private SceneObject m_scene;
        private BonusLevelResponse m_restoreResponse;
        /// <summary>
        /// Fails so far; also picks which heart placeholder receives the next fail icon.
        /// </summary>
        private int m_failsCount;
        private readonly ActionBuilder m_actionBuilder = new ActionBuilder();
        private ActionActivator m_activator;
        private BitmapTextSceneObject totalWinAmountText;
        private int totalWinAmount;

        private Animation animAppear;
        private Animation animAppearBlackAndWhite;
        private Animation m_foggingAnimation;
        private Animation m_textAnimation;
        private ActionActivator activator;
        /// <summary>
        /// Set once the final reveal starts; winning slots then also get the fogging animation.
        /// </summary>
        private bool m_isShowResults;
        private IContentManager m_contentManager;

        /// <summary>
        /// Fail text sprites that HideControls hides for every photo when the scene is created.
        /// </summary>
        static readonly string[] hiddenObjectsPatterns = { "foto{0}failselected.textsprite", "foto{0}fail.textsprite", };

        public event Action<int> ItemSelected;
        public event Action<bool> ControlsEnabled;
        public event Action AnimationFinished;

        public SceneObject Scene
        {
            get { return m_scene; }
        }

        /// <summary>
        /// The events are invoked without null checks, so ControlsEnabled needs a subscriber before
        /// a non-restored Create.
        /// </summary>
        public void Create(SlotsGame game, IContentManager contentManager, BonusLevelResponse response, MinigameStartParams startParams)
        {
            m_contentManager = contentManager;
            var sceneResource = contentManager.Load<SceneResource>(Path + "scene.object");
			

            var sceneBuilder = new SceneBuilder();
            m_scene = sceneBuilder.BuildScene(game, contentManager, sceneResource);

            activator = new ActionActivator(game.FramePulse, null);
            using (var mapStream = Utils.GetPackageStorageStream(game.Platform, "game8.zip", "slot/map.xml"))
            {
                if (mapStream.Value != null)
                    LoadMap(mapStream.Value);
            }

            string appearAnimation;
            // One appearAnimation entry replaces the fogging, text and appear tweens alike. The
            // black-and-white tween always comes from the round path, and each load keeps only the
            // first animation.
            m_scatterMap.TryGetValue("appearAnimation", out appearAnimation);
            m_foggingAnimation = contentManager.Load<Animation[]>(appearAnimation ?? Path + "fogging.tween")[0];
            m_textAnimation = contentManager.Load<Animation[]>(appearAnimation ?? Path + "text.tween")[0];
            animAppear = contentManager.Load<Animation[]>(appearAnimation ?? Path + "appear.tween")[0];
            animAppearBlackAndWhite = contentManager.Load<Animation[]>(Path + "appearBW.tween")[0];

            for (int i = 0; i < FotosCount; i++)
            {
                var button = GetPhotoButton(i);
                // Copies the loop variable so each handler reports its own slot.
                var index = i;
                button.Up += (b, t1, t2) =>
                {
                    // Disables the pressed button at once so a second tap cannot send a duplicate
                    // pick. The 0-based index goes to ItemSelected.
                    b.Enable = false;
                    ItemSelected(index);
                };
            }
            totalWinAmountText = m_scene.FindById<BitmapTextSceneObject>("totalwin.text");
            totalWinAmountText.Visible = true;
            totalWinAmountText.TextRenderer.Text = "0";
            HideControls();
            // A fresh round shows the risk label for the response's selection and allows picks. A
            // restored round keeps the response for Start to replay.
            if (!startParams.IsRestored)
            {
                ShowRiskLabel(response.userSelection);
                ControlsEnabled(true);
            }
            else
                m_restoreResponse = response;
        }


        private void LoadMap(System.IO.Stream packageStream)
        {
            using (var xml = Xml.Load(packageStream))
            {
                var root = xml.Root;
                m_scatterMap = FillMap(root, "scatter");
            }
        }

        /// <summary>
        /// Collects the name and value attributes of each child of the named element. Children
        /// missing either attribute are skipped, a repeated name makes Dictionary.Add throw, and a
        /// missing element yields an empty map.
        /// </summary>
        private static Dictionary<string, string> FillMap(XmlNode root, string name)
        {
            var result = new Dictionary<string, string>();

            var swablo = root.Element(name);
            if (swablo != null)
            {
                foreach (var node in swablo.Elements())
                {
                    var attribName = node.Attribute("name");
                    var attribValue = node.Attribute("value");
                    if (attribName != null && attribValue != null)
                        result.Add(attribName, attribValue);
                }
            }
            return result;
        }

        /// <summary>
        /// Plays the looping round music and allows picks. It then replays stored results if Create
        /// received a restored response.
        /// </summary>
        public void Start(ISoundManager soundManager)
        {
            m_soundManager = soundManager;
            m_soundManager.Play("bg_music_game", true, false);
            ControlsEnabled(true);
            if (m_restoreResponse != null)
                RestoreResults();
        }

        public string GetContentPath()
        {
            return Path;
        }

        private void RestoreResults()
        {
            // NUMBER_OF_ROOM, when present, chooses which risk label is shown.
            var additionalValues = m_restoreResponse.additionalValues;
            if (additionalValues.ContainsKey("NUMBER_OF_ROOM"))
                ShowRiskLabel((int)additionalValues["NUMBER_OF_ROOM"]);

            var results = m_restoreResponse.values;
            if (results == null || results.Count == 0)
                return;
            var icons = m_restoreResponse.icons;

            var actionsToInterval = new List<AbstractIntervalAction>();
            // Values above zero are wins; zero or less counts as a fail and raises m_failsCount
            // before its reveal, so its heart lands on the right placeholder. The total sums every
            // value.
            for (int i = 0; i < results.Count; i++)
            {
                var isSuccess = results[i] > 0;
                if (!isSuccess)
                    m_failsCount++;
                totalWinAmount += results[i];
                // Slot ids come from icons offset by one: values[0] is shown on the slot given by
                // icons[1]. Because silent is false, each fail also gets a heart.
                var parInterval = ShowResult((int)icons[i + 1], isSuccess, results[i], false);
                actionsToInterval.Add(parInterval);
            }
            // The saved picks replay one after another, then picks are enabled again.
            var interval = new SequenceInterval(actionsToInterval);

            activator = new ActionActivator(m_scene.Game.FramePulse, interval);
            activator.Start();
            interval.Done += () => ControlsEnabled(true);
            totalWinAmountText.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(totalWinAmount);
            m_restoreResponse = null;
        }

        /// <summary>
        /// Builds, but does not start, the reveal for one slot: a random win or fail photo in the
        /// slot's placeholder plus its text, run in parallel. Returns null for an already hidden
        /// button, which is how ShowAllResults skips slots that were picked.
        /// </summary>
        private ParallelInterval ShowResult(int selectionId, bool success, int value, bool silent)
        {
            var button = GetPhotoButton(selectionId);
            if (!button.Visible)
                return null;

            // Hiding the button marks the slot as revealed for later calls.
            button.Visible = button.Enable = false;

            var selectedPhotoPlaceholder = GetPhotoPlaceholder(selectionId);
            var selectedPhoto = GetPhotoSprite(success ? winPhotoIndexes : failPhotoIndexes);
            // Photo and text stay hidden until their animation begins, so nothing appears before
            // its step in a sequence.
            selectedPhoto.SetVisibility(false);
            selectedPhotoPlaceholder.AddChild(selectedPhoto);

            var appearAction = Utils.BuildAction(selectedPhoto, (success) ? animAppear : animAppearBlackAndWhite,
                m_actionBuilder, m_scene.Game);
            AbstractIntervalAction fogAction = null;
            AbstractIntervalAction textAction;
            SceneObject textToShow;
            if (success)
            {
                if (m_isShowResults)
                    fogAction = Utils.BuildAction(selectedPhoto, m_foggingAnimation, m_actionBuilder, m_scene.Game);
                // Silent reveals, from the final sweep, use the plain text objects; picked slots
                // use the selected variants. The text takes the placeholder's angle so it follows
                // a rotated photo.
                var textObject = silent ? GetWinUnselectedTextObject(selectionId) : GetWinSelectedTextObject(selectionId);
                textObject.SetVisibility(false);
                textObject.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(value);
                textToShow = textObject;
                textToShow.TransformModel.Angle = selectedPhotoPlaceholder.TransformModel.Angle;
                // Shows the running total, which callers add to before calling.
                totalWinAmountText.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(totalWinAmount);
            }
            else
            {
                var textObject = silent ? GetFailUnselectedObject(selectionId) : GetFailSelectedObject(selectionId);
                textToShow = textObject;
                // Only picked fails get a heart, placed by the current m_failsCount, so callers
                // must increment it first.
                if (!silent)
                    AddFailHeartIcon(m_failsCount);
            }
            textAction = Utils.BuildAction(textToShow, m_textAnimation, m_actionBuilder, m_scene.Game);
            textAction.Beginning += () => textToShow.SetVisibility(true);
            appearAction.Beginning += () => selectedPhoto.SetVisibility(true);
            var parAction = (fogAction == null) ? new ParallelInterval(textAction, appearAction) : new ParallelInterval(textAction, appearAction, fogAction);
            return parAction;
        }

        /// <summary>
        /// Reveals the player's pick. During play, icons[0] holds the pick's value. On the
        /// finishing response the value is read from icons[id], because icons then lists every
        /// slot. For example, with userSelection 4 and icons[4] = 0, the pick counts as a fail and
        /// adds a heart.
        /// </summary>
        public void ShowResult(BonusLevelResponse response, bool finished)
        {
            var id = response.userSelection;
            var icons = response.icons;
            var result = (int)icons[0];
            if (finished)
                result = (int)icons[id];
            totalWinAmount += result;
            // Here only zero is a fail, whereas RestoreResults and ShowAllResults treat any value
            // not above zero as a fail.
            var success = result != 0;
            if (!success)
            {
                m_soundManager.Play("fail_result", false, false);
                m_failsCount++;
            }
            else
                m_soundManager.Play("win_result", false, false);

            var parInterval = ShowResult(id, success, result, false);
            activator = new ActionActivator(m_scene.Game.FramePulse, parInterval);
            activator.Start();
            // Picks are re-enabled once this reveal ends; on the finishing response the remaining
            // slots are revealed afterwards.
            parInterval.Done += () =>
            {
                ControlsEnabled(true);
                if (finished)
                    ShowAllResults(icons);
            };
        }

        /// <summary>
        /// Index i of icons is slot i; slots already hidden return null and are left out. The
        /// reveals play in sequence, and AnimationFinished is raised at the end. Totals are not
        /// changed here.
        /// </summary>
        private void ShowAllResults(List<long> icons)
        {
            m_isShowResults = true;
            var actionsToInterval = new List<AbstractIntervalAction>();
            for (int i = 0; i < icons.Count; i++)
            {
                var parInterval = ShowResult(i, (int)icons[i] > 0, (int)icons[i], true);
                if (parInterval != null)
                    actionsToInterval.Add(parInterval);
            }
            var interval = new SequenceInterval(actionsToInterval.ToArray());
            activator = new ActionActivator(m_scene.Game.FramePulse, interval);
            activator.Start();
            interval.Done += AnimationFinished;
        }

        /// <summary>
        /// Builds a new scene from the bonus/lose content on each call, using the stored content
        /// manager.
        /// </summary>
        public SceneObject GetWinningPopup()
        {
            var game = m_scene.Game;
            var contentManager = m_contentManager;
            var sceneBuilder = new SceneBuilder();
            var restoreScene = contentManager.Load<SceneResource>("bonus/lose/scene.object");
            return sceneBuilder.BuildScene(game, contentManager, restoreScene);
        }

        /// <summary>
        /// Only the most recent activator is stopped. The nulled fields make a repeat call skip the
        /// sound and scene teardown.
        /// </summary>
        public void Destroy()
        {
            if (activator != null)
                activator.Stop();
            if (m_soundManager != null)
            {
                m_soundManager.Stop("bg_music_game");
                m_soundManager.Dispose();
                m_soundManager = null;
            }
            if (m_scene != null)
            {
                m_scene.Dispose();
                m_scene = null;
            }
        }

        // Добавляем иконку сердечка(фэйла) на его место
        private void AddFailHeartIcon(int failsCount)
        {
            // The placeholder id uses the fail count, so the first fail fills heart1.placeholder
            // and the third fills heart3.placeholder.
            var heardSprite = new SpriteSceneObject(m_scene.Game, m_contentManager) { SpriteName = "bonus/round0/_i_heart.spr" };
            m_scene.FindById<SceneObject>(string.Format("heart{0}.placeholder", failsCount)).AddChild(heardSprite);

        }
        /// <summary>
        /// Converts a 0-based slot index to the 1-based scene id (index 0 gives foto1.button);
        /// returns null after the scene is disposed.
        /// </summary>
        private Button GetPhotoButton(int index)
        {
            if (m_scene == null)
                return null;
            return m_scene.FindById<Button>(string.Format("foto{0}.button", index + 1));
        }

        void HideControls()
        {
            // Hides both fail text sprites of all 15 photos, then the risk labels 1 to 3;
            // ShowRiskLabel later reveals one of them.
            foreach (var pattern in hiddenObjectsPatterns)
            {
                for (int i = 0; i < FotosCount; i++)
                {
                    m_scene.FindById<SceneObject>(string.Format(pattern, i + 1)).Visible = false;
                }
            }
            for (int i = 1; i < 4; i++)
            {
                m_scene.FindById<SceneObject>(string.Format("{0}.textsprite", i)).Visible = false;
            }
        }

        /// <summary>
        /// Draws a random entry, e.g. entry 2 of failPhotoIndexes gives _i_14.spr, and returns a
        /// new sprite not yet attached to the scene.
        /// </summary>
        private SpriteSceneObject GetPhotoSprite(int[] source)
        {
            if (source == null || source.Length == 0)
                return null;
            var iconId = randomIcon.Next(0, source.Length);
            return new SpriteSceneObject(m_scene.Game, m_contentManager) { SpriteName = GetIconSpriteName(source[iconId]) };
        }

        private string GetIconSpriteName(int id)
        {
            return string.Format("bonus/round0/_i_{0}.spr", id);
        }



        private SceneObject GetFailSelectedObject(int index)
        {
            return m_scene.FindById<SceneObject>(string.Format("foto{0}failselected.textsprite", index + 1));
        }

        private SceneObject GetFailUnselectedObject(int index)
        {
            return m_scene.FindById<SceneObject>(string.Format("foto{0}fail.textsprite", index + 1));
        }

        private BitmapTextSceneObject GetWinSelectedTextObject(int index)
        {
            return m_scene.FindById<BitmapTextSceneObject>(string.Format("foto{0}selected.text", index + 1));
        }

        private BitmapTextSceneObject GetWinUnselectedTextObject(int index)
        {
            return m_scene.FindById<BitmapTextSceneObject>(string.Format("foto{0}.text", index + 1));
        }

        private SceneObject GetPhotoPlaceholder(int index)
        {
            return m_scene.FindById<SceneObject>(string.Format("foto{0}.placeholder", index + 1));
        }

        /// <summary>
        /// Label ids are 1-based: selection 0 shows 1.textsprite. The null check leaves the scene
        /// unchanged when the lookup finds nothing.
        /// </summary>
        private void ShowRiskLabel(int id)
        {
            var label = m_scene.FindById<SceneObject>(string.Format("{0}.textsprite", id + 1));
            if (label != null)
                label.Visible = true;
        }

        /// <summary>
        /// When the two selections differ, the locally pressed button is re-enabled and the button
        /// for userSelection is disabled. Equal selections need no change.
        /// </summary>
        public void RollbackSelectionChanges(int userSelection, int localSelection)
        {
            if (userSelection != localSelection)
            {
                var oldSelectionButton = GetPhotoButton(localSelection);
                var newSelectionButton = GetPhotoButton(userSelection);

                oldSelectionButton.Enable = true;
                newSelectionButton.Enable = false;
            }
        }
    }
}
