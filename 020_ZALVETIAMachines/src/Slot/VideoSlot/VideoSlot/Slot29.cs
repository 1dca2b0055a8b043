/*
 * Finds a "super stack", a block of at least 3x3 identical symbols on the reels, and plays one big
 * video over it. FillVideos records which icon is at each position, and GetSuperStack fills the
 * gaps in that map and runs the detector over it. GetAdditionalVideoAction turns a found stack
 * into a video object, chooses the file, size and repeat count from the icon id, and hides the
 * symbols and dividers underneath while the video plays. StackVideo holds the current video until
 * ClearLines or Dispose removes it. Anticipation uses stack-aware items per reel.
 */
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Common.SuperStack;
using ZALVETIA.Machines.VideoSlot;
using ZALVETIA.Machines.VideoSlot.SuperStack;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Ext.Utils;
using Evtero.Scene.V2;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Utils;
using System;
using System.Collections.Generic;
using Evtero.Components;


namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
    internal class Slot29 : ZALVETIA.Machines.VideoSlot.VideoSlot.Slot
    {
        private const int MinStackSize = 3;
        private const int FlaskIconId = 8;
        private const int TrumpetIconId = 11;

        public event Action<int> AdditionalVideoStarted;

        public event Action AdditionalVideoFinished;

        /// <summary>
        /// Set to the content manager passed to the constructor; it loads the stack videos and is
        /// disposed by Dispose.
        /// </summary>
        private IContentManager slotContentManager;

        public Slot29(SlotsGame game, IContentManager commonContentManager, IDispatcher dispatcher)
            : base(game, commonContentManager, dispatcher)
        {
            slotContentManager = commonContentManager;
        }

        /// <summary>
        /// The stack video now on screen, or null; RemoveAdditionalVideo and Pause use it.
        /// </summary>
        public FoxtrotStackVideoObject StackVideo { get; private set; }

        protected override void FillVideos(ref List<IDrawableIcon> videos, int icon, int pos, WinLineResult resultWinLine, List<List<int>> viewReels)
        {
            // Keeps the first icon recorded for a position; later calls for the same position
            // leave the map unchanged.
            if (!m_iconMap.ContainsKey(pos))
            {
                m_iconMap.Add(pos, icon);
            }

            base.FillVideos(ref videos, icon, pos, resultWinLine, viewReels);
        }
        
        protected override int GetScatterAmount(int wildAmount, int scatterAmount)
        {
            // The scatter count is the wild count plus one; the passed scatterAmount is not used.
            return wildAmount + 1;
        }

        protected override Dictionary<int, AnticipationItem> InitAnticipator(SceneObject scene, IContentManager cm)
        {
            Dictionary<int, AnticipationItem> anticipationList = new Dictionary<int, AnticipationItem>();
            
            foreach (int reelIndex in AnticipationIndexes)
            {
                // Adds one stack anticipation item for each reel index in AnticipationIndexes.
                anticipationList.Add(reelIndex, new StackAnticipationItem(Configuration, m_game, cm, scene, reelIndex, 5, null));
            }

            return anticipationList;
        }

        protected override bool GetAnticipationFlagValue(int reelIndex, AnticipationItem anticipationItem)
        {
            var stackAnticipationItem = anticipationItem as StackAnticipationItem;
            if (stackAnticipationItem == null)
            {
                return base.GetAnticipationFlagValue(reelIndex, anticipationItem);
            }

            // Stack items decide for themselves; any other item type falls back to the base rule.
            return stackAnticipationItem.GetAnticipationFlagValue(reelIndex, stackAnticipationItem);
        }

        public SuperStackDescription GetSuperStack(SpinResult result)
        {
            var totalSymbols = IconsCount * ReelsCount;
            for (var i = 0; i < totalSymbols; i++)
            {
                // Positions with no icon recorded get -1, so the detector sees a complete grid of
                // ReelsCount by IconsCount entries.
                if (!m_iconMap.ContainsKey(i))
                {
                    m_iconMap.Add(i, -1);
                }
            }

            var detector = new SuperStackDetector(new Size(MinStackSize, MinStackSize), new Size(ReelsCount, IconsCount), new List<int> { 2 })
                           {
                               IconOrdinalPositionMap = m_iconMap
                           };
            // With no stack found, an empty description is returned instead of null, so callers
            // can check IsValid.
            return detector.GetSuperStack(result) ?? new SuperStackDescription();
        }

        protected override AbstractIntervalAction GetAdditionalVideoAction(SpinResult result)
        {
            var superStack = GetSuperStack(result);

            if (superStack.IsValid == false)
            {
                return new EmptyIntervalAction(0);
            }

            // The placeholder id joins the stack's starting column and its width: a stack at
            // column 1 that is 3 reels wide looks for "video13.placeholder".
            var container = Scene.FindById<SceneObject>(string.Format("video{0}{1}.placeholder", superStack.Position.X, superStack.Size.Width));

            if (container == null)
            {
                return new EmptyIntervalAction(0);
            }

            var videoObject = new FoxtrotStackVideoObject(m_game, slotContentManager);

            // Any case that can't produce a video (no stack, no placeholder, no video loaded)
            // returns an empty action, so the caller still gets an action to run.
            videoObject.CreateExpandedVideo(GetVideoFilePath(superStack.IconId, superStack.Size.Width), GetVideoSizeSize(superStack, container));
            
            if (videoObject.HasVideo == false)
            {
                return new EmptyIntervalAction(0);
            }

            container.AddChild(videoObject.MainVideo);
            // The video object starts hidden; only the main video is attached to the placeholder,
            // and the icon videos are added as extras.
            videoObject.Visible = false;
            superStack.AdditionalIcons.ForEach(icon => 
                videoObject.AddAdditionalVideo(CreateIconVideo(icon.IconId, icon.OrdinalNumber)));
            Scene.AddChild(videoObject);
            StackVideo = videoObject;

            var videoAction = GetVideoAction(videoObject, superStack);

            // Fire-once subscriptions keep these steps from running more than once, even if
            // Beginning or Done is raised again.
            EventUtils.SubscribeFireOnceEvent(a => videoAction.Beginning += a, a => videoAction.Beginning -= a, () =>
            {
                // For icon ids of 8 and above, the symbols and dividers under the stack are hidden
                // for the whole play and shown again when it ends.
                if (ShouldHideBgWhilePlayingBigVideo(superStack.IconId))
                {
                    SetBgIconsVisibility(superStack, false);
                    SetDevidersVisibility(superStack, false);
                    videoAction.Done += () =>
                    {
                        SetBgIconsVisibility(superStack, true);
                        SetDevidersVisibility(superStack, true);
                    };
                }
                // The game goes back to idle while the video plays, unless free spins or autospin
                // are running.
                if (!IsFreeSpins(result) && !IsAutoSpin)
                {
                    ToIdle();
                }

                if (AdditionalVideoStarted != null)
                {
                    AdditionalVideoStarted.Invoke(superStack.IconId);
                }
                
            });
            EventUtils.SubscribeFireOnceEvent(a => videoAction.Done += a, a => videoAction.Done -= a, () =>
            {
                if (AdditionalVideoFinished != null)
                {
                    AdditionalVideoFinished.Invoke();
                }
            });

            return videoAction;
        }

        private void SetDevidersVisibility(SuperStackDescription superStackDescription, bool visible)
        {
            // Only dividers inside the stack are changed: at column 1 with width 3, i is 1 and 2,
            // giving devider2 and devider3; missing sprites are skipped.
            for (int i = 1; i < superStackDescription.Size.Width; i++)
            {
                var deviderX = i + superStackDescription.Position.X;
                var devider = Scene.FindById<SceneObject>(string.Format("devider{0}.sprite", deviderX));
                if (devider == null)
                {
                    continue;
                }
                devider.Visible = visible;  
            }
        }

        private bool ShouldHideBgWhilePlayingBigVideo(int iconId)
        {
            return iconId >= FlaskIconId;
        }

        private AbstractIntervalAction GetVideoAction(FoxtrotStackVideoObject videoObject, SuperStackDescription superStackDescription)
        {
            var videoAction = new VideoAction(videoObject.MainVideo.VideoPlayer);

            //Normal video action
            if (superStackDescription.IconId < FlaskIconId)
            {
                return videoAction;
            }

            if (superStackDescription.IconId == FlaskIconId || superStackDescription.IconId == TrumpetIconId)
            {
                return new RepeatInterval(videoAction, 3);
            }

            return new RepeatInterval(videoAction, 2);
        }

        private static Size GetVideoSizeSize(SuperStackDescription superStackDescription, SceneObject container)
        {
            // Videos for icon ids of 8 and above are square, with each side equal to the
            // placeholder's height; others fill the whole placeholder.
            if (superStackDescription.IconId >= FlaskIconId)
            {
                return new Size(container.Size.Height, container.Size.Height);
            }

            //Regular video
            return container.Size;
        }

        private static string GetVideoFilePath(int superStackIconId, int reelCount)
        {
            // Video numbers are one above the icon id: icon 9 gives "slot/video_big_10.bik", and a
            // regular icon 4 three reels wide gives "slot/video_big_35.bik".
            if (superStackIconId >= FlaskIconId)
            {
                return string.Format("slot/video_big_{0}.bik", superStackIconId + 1);
            }

            //Regular video
            return string.Format("slot/video_big_{0}{1}.bik", reelCount, superStackIconId + 1);
        }

        private void SetBgIconsVisibility(SuperStackDescription superStackDescription, bool visible)
        {
            // Changes the visibility of every cell in the stack, found by its reel and row.
            superStackDescription.StackIcons.ForEach(p => m_reelsSceneObjects[p.ReelId].SetIconVisible(p.RowId, visible));
            superStackDescription.StackIcons.ForEach(p => m_reelsSceneObjects[p.ReelId].SetIconVisible(p.RowId, visible));
        }

        /// <summary>
        /// 1) Remove video
        /// 2) Clear reels
        /// </summary>
        public override void ClearLines()
        {
            RemoveAdditionalVideo();
            base.ClearLines();
        }

        private void RemoveAdditionalVideo()
        {
            // Returns at once when no video is shown, so ClearLines and Dispose can both call
            // this.
            if (StackVideo == null)
            {
                return;
            }
            Scene.RemoveChild(StackVideo, ComponentRemoveMode.Remove);
            // The stack video is disposed only when it has a main video; the reference is cleared
            // in both cases.
            if (StackVideo.MainVideo != null)
            {
                StackVideo.MainVideo.RemoveFromParentAndDispose();
                StackVideo.Dispose();
            }
            StackVideo = null; 
        }

        public override void Dispose()
        {
            // The video goes before the content manager that loaded it.
            RemoveAdditionalVideo();
            if (slotContentManager != null)
            {
                slotContentManager.Dispose();
                slotContentManager = null;
            }

            base.Dispose();
        }

        public void Pause(bool pause)
        {
            // Only the main stack video is paused; the extra icon videos are not changed.
            if (StackVideo != null && StackVideo.MainVideo.VideoPlayer != null)
            {
                StackVideo.MainVideo.VideoPlayer.Pause = pause;
            }
        }
    }
}
