/*
 * Shows, plays and hides the per-reel visuals that build suspense around one configured icon ID
 * while reels stop, and decides per spin whether that suspense runs. The constructor reads comma-,
 * pipe- and semicolon-separated lists from the plugin configuration, creates hidden sprites,
 * looping videos and loaded sub-scenes, and parents each to a placeholder found by formatting a
 * reel number into a configured pattern. VerifyResult scans the spin result to set IsAnticipation
 * and FirstAnticipationReelIndex. Play is then called as each reel lands: it shows that reel's
 * visuals or counts a miss. Stop(reelIndex) turns anticipation off once too few reels can still
 * reach the minimum count, Stop() hides everything, and ResetAnticipation clears the per-spin
 * counters for the next spin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Content;
using Evtero.Events;
using Evtero.Media;
using Evtero.Scene;
using Evtero.Scene.V1;
using Evtero.Scene.V2;
using Evtero.Video;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using XLog;

using Evtero.Scene.V3;

using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using ApiResult = Slots.Common.API.Model.Machine.SpinResult;
using ZALVETIA.Machines.Shared;
using ReelsEngine;

namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
    /// <summary>
    /// Built once per anticipation icon ID; every visual list stays null when its configuration key
    /// is missing or empty, so each method checks for null before using a list.
    /// </summary>
    public class AnticipationItem : IDisposable
    {
        private readonly SlotsGame m_game;
        /// <summary>
        /// Comma-split names with no further parsing; stays null when the key is empty.
        /// </summary>
        private readonly List<string> m_anticipationSounds;
        /// <summary>
        /// One sprite per configured name; sprite i goes to placeholder (i % reelsCount) + 1, so
        /// with 5 reels sprites 0 and 5 share placeholder 1.
        /// </summary>
        private readonly List<SpriteSceneObject> m_anticipationSprites;
        /// <summary>
        /// One group per '|' segment, with an empty group kept for an empty segment, so that group
        /// k lines up with sprite k when HighlightReel indexes both lists with the same number.
        /// </summary>
        private readonly List<List<SpriteSceneObject>> m_additionlObjects;
        private readonly List<VideoSceneObject> m_anticipationVideosList;
        private readonly List<SceneObject> m_anticipationScenesList;
        private readonly List<AbstractAction> m_anticipationActions;
        /// <summary>
        /// Same length as the actions list; a slot is filled only when HighlightReel starts that
        /// action, so Stop skips null slots.
        /// </summary>
        private readonly ActionActivator[] m_anticipationActvtrs;
        /// <summary>
        /// Filled with 1-based placeholder lookups, so entry i holds the object for action i;
        /// entries can be null when the ID is not found.
        /// </summary>
        private List<SceneObject> m_actionsPlaceholders;
        protected readonly int m_currentAnticipationIconId;

        /// <summary>
        /// Minimum icon count that still counts as a win; stays 0 when the key is absent.
        /// </summary>
        protected readonly int m_anticipationMinIconCount;

        /// <summary>
        /// Number of reels in the win-index list that stopped without the icon this spin;
        /// AnticipationShouldBeStopped subtracts it from the possible total.
        /// </summary>
        protected int failAnticipationReelsCount;

        /// <summary>
        /// When set, Play highlights every reel whatever icons it shows.
        /// </summary>
        protected bool m_isCustomAnticipation;

        protected readonly List<int> m_winAnticipationIndexes = new List<int>();

        protected int winIconCount;

        private PluginConfiguration m_configuration;
        /// <summary>
        /// Флажок що виконується анімація Якоря
        /// </summary>
        public bool IsAnticipation { get; protected set; }


        /// <summary>
        /// Forces anticipation on for the spin, bypassing the icon checks in Play;
        /// ResetAnticipation clears both flags.
        /// </summary>
        public void SetCustomAnticipation()
        {
            IsAnticipation = true;
            m_isCustomAnticipation = true;
        }

        public AnticipationItem(PluginConfiguration configuration, SlotsGame game, IContentManager manager, SceneObject scene, int anticipationKey, int reelsCount = 5, List<AbstractAction> anticipationActions = null)
        {
            m_configuration = configuration;
            m_currentAnticipationIconId = anticipationKey;
            // Sounds are only stored here and handed out through AnticipationSounds.
            string value = configuration.GetValue(ConfigurationSectionType.Resource, "anticipationSound");
            if (!string.IsNullOrEmpty(value))
            {
                string[] toLoad = value.Split(',');
                m_anticipationSounds = toLoad.ToList();
            }

            // The shared key wins over the per-icon key; the per-icon key is read only when the
            // shared one is missing.
            value = configuration.GetValue(ConfigurationSectionType.Resource, "anticipationSprites")
                ?? configuration.GetValue(ConfigurationSectionType.Resource, "anticipationSprites_"+anticipationKey);
            if (!string.IsNullOrEmpty(value))
            {
                string[] spritesList = value.Split(',');

                // The placeholder format must contain {0}; the sprite-specific key is tried first,
                // then the shared per-icon key, then a default pattern.
                value = configuration.GetValue(ConfigurationSectionType.Scene,
                            "anticipationSpritesPlacehoderFormat_" + anticipationKey) ??
                        configuration.GetValue(ConfigurationSectionType.Scene,
                            "anticipationPlacehoderFormat_" + anticipationKey) ??
                        "anticipation{0}.placeholder";
                m_anticipationSprites = new List<SpriteSceneObject>();
                for (int i = 0; i < spritesList.Length; i++)
                {
                    SpriteSceneObject sprite = new SpriteSceneObject(game, manager) { SpriteName = spritesList[i] };
                    sprite.Initialize();
                    sprite.SetVisibility(false);
                    // With reelsCount 5, sprite 6 looks up placeholder 2; when no placeholder is
                    // found the sprite is still kept in the list but has no parent.
                    SceneObject p = scene.FindById<SceneObject>(string.Format(value, i % reelsCount + 1));
                    if (p != null)
                    {
                        p.AddChild(sprite);
                    }
                    m_anticipationSprites.Add(sprite);
                }
            }

            value = configuration.GetValue(ConfigurationSectionType.Resource, "additionalAnticipationObjects");
            if (!string.IsNullOrEmpty(value))
            {
                // Format is groups split by '|', objects by ';', and each object as
                // "sceneId,spriteName"; every object needs both parts, and the scene ID must exist
                // because the lookup result is used without a null check.
                string[] loadDesc = value.Split('|');
                m_additionlObjects = new List<List<SpriteSceneObject>>();
                foreach (string s in loadDesc)
                {
                    List<SpriteSceneObject> objects = new List<SpriteSceneObject>();
                    if (s != "")
                    {
                        string[] objsDesc = s.Split(';');
                        foreach (string objectDesc in objsDesc)
                        {
                            if (objectDesc != "")
                            {
                                string[] desc = objectDesc.Split(',');
                                SceneObject so = scene.FindById<SceneObject>(desc[0]);
                                SpriteSceneObject sprtab = new SpriteSceneObject(game, manager) { SpriteName = desc[1] };
                                sprtab.Initialize();
                                so.AddChild(sprtab);
                                objects.Add(sprtab);
                            }
                        }
                    }
                    // Added even when empty so that group indexes stay aligned with sprite
                    // indexes.
                    m_additionlObjects.Add(objects);
                }

            }

            value = configuration.GetValue(ConfigurationSectionType.Resource, "anticipationVideos_"+anticipationKey);
            if (!string.IsNullOrEmpty(value))
            {
                string[] toLoad = value.Split(',');

                m_anticipationVideosList = new List<VideoSceneObject>();
                value = configuration.GetValue(ConfigurationSectionType.Scene,
                            "anticipationVideosPlacehoderFormat_" + anticipationKey) ??
                        configuration.GetValue(ConfigurationSectionType.Scene,
                            "anticipationPlacehoderFormat_" + anticipationKey) ??
                        "anticipation{0}.placeholder";
                for (int index = 0; index < toLoad.Length; index++)
                {
                    VideoSceneObject video = new VideoSceneObject(game, manager, null);
                    video.VideoName = toLoad[index];
                    video.Initialize();
                    // Looped so the video keeps playing until Stop halts it.
                    video.VideoPlayer.Loop = true;
                    video.SetVisibility(false);

                    // Same reel-number mapping as the sprites: video index modulo reelsCount, plus
                    // one.
                    SceneObject o = scene.FindById<SceneObject>(string.Format(value, index % reelsCount + 1));

                    if (o != null)
                    {
                        o.AddChild(video);
                    }
                    m_anticipationVideosList.Add(video);
                }
            }

            // Reel indexes where the icon can still complete a win; each entry must parse as an
            // integer or Int32.Parse throws.
            value = configuration.GetValue(ConfigurationSectionType.Mechanics, "winAnticipationIndexes_"+anticipationKey);
            if (value != null)
            {
                string[] indexTexts = value.Split(',');
                foreach (string item in indexTexts)
                {
                    AnticipationIndexes.Add(Int32.Parse(item));
                }
            }
            value = configuration.GetValue(ConfigurationSectionType.Mechanics, "anticipationMinIconCount_"+anticipationKey);
            if (value != null)
            {
                m_anticipationMinIconCount = Int32.Parse(value);
            }
            m_game = game;
            m_anticipationActions = anticipationActions;
            // This placeholder format takes 1-based action numbers and is only used when actions
            // are supplied.
            value = configuration.GetValue(ConfigurationSectionType.Scene, "anticipationTweensPlacehoderFormat_"+anticipationKey);
            if (anticipationActions != null)
            {
                m_anticipationActvtrs = new ActionActivator[anticipationActions.Count];
                if (value != null)
                {
                    m_actionsPlaceholders = new List<SceneObject>(anticipationActions.Count);
                    // Index runs from 1, so for three actions the placeholders are format(1),
                    // format(2) and format(3), stored at list positions 0 to 2.
                    for (int i = 1; i <= anticipationActions.Count; i++)
                    {
                        m_actionsPlaceholders.Add(scene.FindById<SceneObject>(String.Format(value, i)));
                    }
                }
            }

            value = configuration.GetValue(ConfigurationSectionType.Scene, "anticipationScenes_" + anticipationKey);
            if (!string.IsNullOrEmpty(value))
            {
                string[] toLoad = value.Split(',');

                m_anticipationScenesList = new List<SceneObject>();
                value = configuration.GetValue(ConfigurationSectionType.Scene,
                            "anticipationScenesPlacehoderFormat_" + anticipationKey) ??
                        configuration.GetValue(ConfigurationSectionType.Scene,
                            "anticipationPlacehoderFormat_" + anticipationKey) ??
                        "anticipation{0}.placeholder";
                for (int index = 0; index < toLoad.Length; index++)
                {
                    string path = toLoad[index];
                    // Each path is loaded as its own sub-scene from its "root" element; a result
                    // that is not a SceneObject is stored as null.
                    GameComponent component = SceneHelper.LoadScene(manager, (Game)game, path, "root");


                    m_anticipationScenesList.Add(component as SceneObject);

                    SceneObject o = scene.FindById<SceneObject>(string.Format(value, index % reelsCount + 1));

                    if (o != null)
                    {
                        o.AddChild(component as SceneObject);
                    }
                }

            }

        }

        public List<string> AnticipationSounds
        {
            get { return m_anticipationSounds; }
        }

        /// <summary>
        /// Set by VerifyResult; holds the last reel index when fewer than two icons are found.
        /// </summary>
        public int FirstAnticipationReelIndex { get; private set; }

        public List<int> AnticipationIndexes
        {
            get { return m_winAnticipationIndexes; }
        }

        /// <summary>
        /// Called as each reel stops; it does nothing unless VerifyResult or SetCustomAnticipation
        /// turned anticipation on.
        /// </summary>
        public virtual void Play(int reelIndex, ReelSceneObject reelsSceneObject, int yIconPosition = 1)
        {
            //перевіряємо що в барабані є потрібний символ для Анотиципації і якщо є то запускаємо анімацію
            if (IsAnticipation)
            {
                // Shows the highlight when the landed reel shows the icon in any position, or for
                // every reel in custom mode.
                if (reelsSceneObject.DisplayedIcons.Any(
                di => di == m_currentAnticipationIconId)
                || m_isCustomAnticipation)
                {
                    HighlightReel(reelIndex, yIconPosition);
                    return;
                }
                //якщо антициаціі нема і це не перший бобабан і перший відбараний анотиципацією тоді даємо слоту зіграти фейл якориться
                if (m_winAnticipationIndexes.Contains(reelIndex))
                {
                    // Each miss on a win reel lowers the remaining possible count that
                    // AnticipationShouldBeStopped compares against the minimum.
                    failAnticipationReelsCount++;
                }
            }
        }

        /// <summary>
        /// Each visual list is indexed by row * 5 + reelIndex; when a list is too short for that,
        /// it falls back to reelIndex. For example, row 1 on reel 2 gives 7, and with only 5
        /// sprites the list uses sprite 2. A list shorter than reelIndex + 1 is skipped.
        /// </summary>
        protected void HighlightReel(int reelIndex, int index)
        {
            int itemIndex = index * 5 + reelIndex;

            if (m_anticipationSprites != null)
            {
                if (m_anticipationSprites.Count > reelIndex)
                {
                    m_anticipationSprites[m_anticipationSprites.Count > itemIndex ? itemIndex : reelIndex].SetVisibility(true);
                    // The additional-object groups are picked with the sprite-list index, so there
                    // must be a group for every sprite index reached here.
                    if (m_additionlObjects != null)
                        foreach (var additionalObject in m_additionlObjects[m_anticipationSprites.Count > itemIndex ? itemIndex : reelIndex])
                        {
                            additionalObject.SetVisibility(true);
                        }
                }
            }

            if (m_anticipationVideosList != null)
            {
                if (m_anticipationVideosList.Count > reelIndex)
                {
                    // The same video is shown and restarted; because it loops, it plays until Stop
                    // is called.
                    m_anticipationVideosList[m_anticipationVideosList.Count > itemIndex ? itemIndex : reelIndex].SetVisibility(true);
                    m_anticipationVideosList[m_anticipationVideosList.Count > itemIndex ? itemIndex : reelIndex].VideoPlayer.Start();

                }
            }
            if (m_anticipationActions != null)
            {
                if (m_anticipationActions.Count > reelIndex)
                {
                    if (m_actionsPlaceholders != null)
                    {
                        var action = m_actionsPlaceholders[m_anticipationActions.Count > itemIndex ? itemIndex : reelIndex];
                        if (action != null) action.SetVisibility(true);
                    }
                    // A new activator is made on each highlight and stored in the matching slot,
                    // replacing any earlier one in that slot.
                    var activator = new ActionActivator(m_game.FramePulse, m_anticipationActions[m_anticipationActions.Count > itemIndex ? itemIndex : reelIndex]);
                    m_anticipationActvtrs[m_anticipationActions.Count > itemIndex ? itemIndex : reelIndex] = activator;
                    activator.Start();
                }
            }

            if (m_anticipationScenesList != null)
            {
                if (m_anticipationScenesList.Count > reelIndex)
                {
                    // The state event name comes from the per-icon format with the 1-based row, so
                    // row 0 sends format(1); the format key must exist for string.Format to
                    // succeed.
                    var eventValue = string.Format(m_configuration.GetValue(ConfigurationSectionType.Scene, string.Format("scenesStatePlacehoderFormat_{0}", m_currentAnticipationIconId)), index + 1);
                    m_anticipationScenesList[m_anticipationScenesList.Count > itemIndex ? itemIndex : reelIndex].
                        SetVisibility(true);
                    m_anticipationScenesList[m_anticipationScenesList.Count > itemIndex ? itemIndex : reelIndex].
                        StateMachine.SendEvent(new ParamEvent<string>(eventValue));
                }
            }
        }

        /// <summary>
        /// Called as reels stop; passing forceStop true ends anticipation whatever the count is.
        /// </summary>
        public void Stop(int reelIndex, bool forceStop = false)
        {
            // Uses the non-short-circuit | operator, so both sides are always evaluated; the
            // result is the same as with ||.
            if ((IsAnticipation && AnticipationShouldBeStopped) | forceStop)
            {
                IsAnticipation = false;
            }

            // When anticipation is still running, nothing is hidden.
            if (IsAnticipation == false)
            {
                if (m_anticipationSprites != null)
                {
                    // Only reels before reelIndex are hidden, so the current and later reels keep
                    // their visuals; additional objects are left as they are here.
                    for (int index = 0; index < reelIndex; index++)
                    {
                        m_anticipationSprites[index].SetVisibility(false);
                    }
                }

                if (m_anticipationVideosList != null)
                {
                    for (int i = 0; i < reelIndex; i++)
                    {
                        VideoSceneObject video = m_anticipationVideosList[i];
                        video.SetVisibility(false);
                        video.VideoPlayer.Stop();
                    }
                }
                if (m_anticipationActvtrs != null)
                {
                    if (m_actionsPlaceholders != null)
                    {
                        for (int i = 0; i < reelIndex; i++)
                        {
                            var action = m_actionsPlaceholders[i];
                            if (action != null) action.SetVisibility(false);
                        }
                    }
                    for (int i = 0; i < reelIndex; i++)
                    {
                        var actvtr = m_anticipationActvtrs[i];
                        if (actvtr != null) actvtr.Stop();
                    }
                }

                if (m_anticipationScenesList != null)
                {
                    // Every scene is hidden and sent back to its "default" state, not just those
                    // before reelIndex.
                    foreach (var scene in m_anticipationScenesList)
                    {
                        scene.SetVisibility(false);
                        scene.StateMachine.SendEvent(new ParamEvent<string>("default"));
                    }

                }

            }
        }

        protected virtual bool AnticipationShouldBeStopped
        {
            // Remaining possible wins are win reels minus misses. For example, with indexes
            // {2,3,4}, a minimum of 3 and one miss, 3 - 1 = 2, which is less than 3, so
            // anticipation stops.
            get { return m_winAnticipationIndexes.Count - failAnticipationReelsCount < m_anticipationMinIconCount; }
        }

        /// <summary>
        /// Hides and stops every visual, including the additional objects, but only when
        /// anticipation is already off; while it is on, the call does nothing.
        /// </summary>
        public void Stop()
        {
            if (IsAnticipation == false)
            {
                if (m_anticipationScenesList != null)
                {
                    foreach (var scene in m_anticipationScenesList)
                    {
                        scene.SetVisibility(false);
                        scene.StateMachine.SendEvent(new ParamEvent<string>("default"));
                    }
                }
                if (m_anticipationSprites != null)
                {
                    foreach (var sprite in m_anticipationSprites)
                    {
                        sprite.SetVisibility(false);
                    }
                }

                if (m_additionlObjects != null)
                {
                    foreach (var objects in m_additionlObjects)
                    {
                        foreach (var additionalObject in objects)
                        {
                            additionalObject.SetVisibility(false);
                        }
                    }
                }

                if (m_anticipationVideosList != null)
                {
                    foreach (var video in m_anticipationVideosList)
                    {
                        video.SetVisibility(false);
                        video.VideoPlayer.Stop();
                    }
                }
                if (m_anticipationActvtrs != null)
                {
                    if (m_actionsPlaceholders != null)
                    {
                        foreach (var action in m_actionsPlaceholders)
                        {
                            if (action != null) action.SetVisibility(false);
                        }
                    }
                    foreach (var activator in m_anticipationActvtrs)
                    {
                        if (activator != null) activator.Stop();
                    }
                }
            }
        }

        //заповнюємо всі даннні
        public virtual bool VerifyResult(ApiResult result)
        {
            // Starts from the last reel so that Math.Min below can only lower it.
            FirstAnticipationReelIndex = Slot.ReelsCount - 1;
            List<List<int>> resultReelWin = result.viewReels;
            bool isAnticipation = false;
            winIconCount = 0;
            List<int> counting = new List<int>();

            // The outer index walks the entries of viewReels up to Slot.IconsCount, and the inner
            // index j is used as the reel position; entries missing from the result are only
            // logged.
            for (int i = 0; i < Slot.IconsCount; i++)
            {
                if (resultReelWin.Count > i)
                {
                    List<int> reel = resultReelWin[i];
                    for (int j = 0; j < reel.Count; j++)
                    {
                        if (reel.Count > j)
                        {
                            if (reel[j] == m_currentAnticipationIconId)
                            {
                                //перевіряємо що є у списку на вертиклаьному барабані символ антинципації 
                                isAnticipation = true;
                                // Keeps the smallest reel position where the icon appears; every
                                // hit is also recorded for the sort below.
                                FirstAnticipationReelIndex = Math.Min(FirstAnticipationReelIndex, j);
                                counting.Add(j);
                                winIconCount++;
                            }
                        }
                        else Log.Debug("Possible unexpected rows count: " + reel.Count + " should be less than " + j);
                    }
                }
                else Log.Debug("Unexpected count of ViewReels: " + resultReelWin.Count + " should be less than " + i);
            }

            // With too few icons, and the first hit at or past the first win reel, anticipation is
            // cancelled. For example, with a minimum of 3 the threshold is 2, so one icon first
            // seen on reel 2 when the first win index is 1 cancels it.
            if (winIconCount < GetMinWinnigIconCount() && m_winAnticipationIndexes.Count > 0 && FirstAnticipationReelIndex >= m_winAnticipationIndexes[0])
            {
                isAnticipation = false;
            }
            else
            {
                // Anticipation starts from the reel of the second icon found. Hits on reels 0 and
                // 2 give [0,2], so 2 is used; with one hit or none, the last reel is used.
                counting.Sort();
                if (counting.Count > 1)
                {
                    FirstAnticipationReelIndex = counting[1];
                }
                else
                {
                    FirstAnticipationReelIndex = Slot.ReelsCount - 1;
                }
            }

            this.IsAnticipation = isAnticipation;

            return isAnticipation;
        }

        /// <summary>
        /// One less than the minimum, because the icon still to land on a later reel would complete
        /// the count; with a minimum of 3 this returns 2.
        /// </summary>
        protected virtual int GetMinWinnigIconCount()
        {
            return m_anticipationMinIconCount - 1;
        }

        /// <summary>
        /// Clears per-spin state; call it before the next spin so that misses and custom mode do
        /// not carry over.
        /// </summary>
        public void ResetAnticipation()
        {
            winIconCount = 0;
            this.failAnticipationReelsCount = 0;
            IsAnticipation = false;
            m_isCustomAnticipation = false;
        }

        /// <summary>
        /// Disposes and clears the sprites, videos, additional objects and scenes; the action
        /// activators are not touched here.
        /// </summary>
        public void Dispose()
        {
            if (m_anticipationVideosList != null)
            {
                foreach (var video in m_anticipationVideosList)
                {
                    video.Dispose();
                }
                m_anticipationVideosList.Clear();
            }
            if (m_anticipationSprites != null)
            {
                foreach (var sprite in m_anticipationSprites)
                {
                    sprite.Dispose();
                }
                m_anticipationSprites.Clear();
            }
            if (m_additionlObjects != null)
            {
                foreach (var objects in m_additionlObjects)
                {
                    foreach (var item in objects)
                    {
                        item.Dispose();
                    }
                }
                m_additionlObjects.Clear();
            }
            if (m_anticipationScenesList != null)
            {
                foreach (var item in m_anticipationScenesList)
                {
                    item.Dispose();
                }
                m_anticipationScenesList.Clear();
            }
        }

        /// <summary>
        /// Named after the class so that log lines show where they came from.
        /// </summary>
        protected static readonly Logger Log = LogManager.Default.GetLogger(typeof(AnticipationItem).Name);
    }
}
