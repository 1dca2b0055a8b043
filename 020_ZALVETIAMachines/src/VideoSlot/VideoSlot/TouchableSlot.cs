/*
 * Runs a pick-one scatter mini-game on top of the reels. StartScatterAnimation goes through the
 * scatter win lines that hold no free-spin icon and gives each of their icons a looping, touchable
 * choose video centred on the icon's placeholder. That video can be preceded by a one-shot initial
 * video, and it is stored in m_addedVideos under a selection key. The first touch records the key,
 * detaches every selection handler and raises OnSelectScatterSlot. ShowScatterResult then plays
 * the win video and text for the chosen key, reveals the other keys and waits a final delay, after
 * which ScatterFinished restores the reels, removes every tracked object and raises
 * OnScatterFinished. Several deferred callbacks check IsSafeToChangeScene so they do nothing once
 * Dispose has run.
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
using Evtero.Renderers;
using Evtero.Models;
using Evtero.Resource.Scene.V1;
using Evtero.Scene.V1;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Scene.V2;
using Evtero.Video;

using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Shared;


namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
    public class TouchableSlot : Slot, ITouchableSlot
    {
        /// <summary>
        /// Draw order given to every scatter video; CreateWinVideoAction also uses this value as a
        /// delay of 1000 milliseconds.
        /// </summary>
        protected const int DRAWORDER_VIDEO = 1000;
        /// <summary>
        /// Default icon id behind FreeSpinIconId; scatter lines containing this icon get no
        /// mini-game videos.
        /// </summary>
        private const int FREE_SPIN_ID = 1;
        /// <summary>
        /// Every scene object created for the mini-game is tracked here until ScatterFinished
        /// removes it or Dispose disposes it; entries are added and removed as videos replace one
        /// another.
        /// </summary>
        protected readonly List<SceneObject> m_scatterObjectsToHide = new List<SceneObject>();
        /// <summary>
        /// Selection key the player touched; -1 until a touch arrives, and with the default
        /// GetSelection, which returns non-negative icon indexes, it matches no key.
        /// </summary>
        private int m_scatterSelection = -1;
        /// <summary>
        /// Set at the start of Dispose; IsSafeToChangeScene and RemoveFromMainScene read it to skip
        /// work that arrives late.
        /// </summary>
        private bool m_disposed = false;

        /// <summary>
        /// Content manager for all scatter assets; unloaded in Unload, disposed and nulled in
        /// Dispose.
        /// </summary>
        protected IContentManager m_scatterContentMngr;

        /// <summary>
        /// Scatter action of the current round, stored by StartScatterAnimation; its line and icons
        /// are hidden while the mini-game runs and shown again in ScatterFinished.
        /// </summary>
        protected IScattterAction m_scatterAction;

        /// <summary>
        /// Parallel to m_tmpSelectionControls: the delegate at index i is attached to the control
        /// at the same index, and Unsubscribe relies on that pairing.
        /// </summary>
        private List<Action<SceneObject, AbstractTouchEvent>> m_tmpSelectionDelegates = new List<Action<SceneObject, AbstractTouchEvent>>();
        private List<SceneObject> m_tmpSelectionControls = new List<SceneObject>();
        
        /// <summary>
        /// Choose video for each selection key; ShowScatterResult walks these entries and looks up
        /// each key in the server's possibleWins.
        /// </summary>
        protected Dictionary<int, VideoSceneObject> m_addedVideos = new Dictionary<int, VideoSceneObject>();

        private ActionBuilder m_actionBuilder;

        /// <summary>
        /// The first VideoSceneObject of each kind in a round loads its video and stores the player
        /// here; later objects of that kind are built with this player and skip VideoName and
        /// Initialize.
        /// </summary>
        private VideoPlayer m_initialScatterVideo;
        private VideoPlayer m_chooseScatterVideo;
        /// <summary>
        /// Text scales picked by GetScale from the text length: up to 3 characters full size, up to
        /// 5 at 0.9, up to 7 at 0.8, longer at 0.65.
        /// </summary>
        private readonly Vector2D[] m_textScales = new[]
        {
            new Vector2D(1f, 1f),
            new Vector2D(0.9f, 0.9f), 
            new Vector2D(0.8f, 0.8f),
            new Vector2D(0.65f, 0.65f)
        }; 

        /// <summary>
        /// Raised from the touch handler with the touched selection key, after all selection
        /// handlers have been detached.
        /// </summary>
        public event EventHandler<SelectedScatterEventArgs> OnSelectScatterSlot;
        /// <summary>
        /// Raised last in ScatterFinished with the bonus flag, the selected win and the server
        /// response.
        /// </summary>
        public event EventHandler<ScatterFinishedEventArgs> OnScatterFinished;
        /// <summary>
        /// Raised when the selected slot's win video begins.
        /// </summary>
        public event EventHandler OnChooseAnimationStarted;

        public virtual int FreeSpinIconId
        {
            get { return FREE_SPIN_ID; }
        }

        public TouchableSlot(SlotsGame game, IContentManager commonContentManager, IDispatcher dispatcher)
            : base(game, commonContentManager, dispatcher)
        {
            // The scatter content manager is the same instance passed to the base constructor.
            m_scatterContentMngr = commonContentManager;
            m_actionBuilder = new ActionBuilder();
        }

        public override void Unload()
        {
            base.Unload();

            m_scatterContentMngr.UnLoad();
        }

        public override void Dispose()
        {
            // The flag is set before anything is released, so callbacks fired during teardown see
            // IsSafeToChangeScene return false.
            m_disposed = true;
            foreach (SceneObject scatterObject in m_scatterObjectsToHide)
            {
                scatterObject.Dispose();
            }
            m_scatterObjectsToHide.Clear();

            base.Dispose();

            m_scatterContentMngr.Dispose();
            m_scatterContentMngr = null;

            // Detaches the touch handlers while both lists still exist; the lists are nulled right
            // after, and Unsubscribe tolerates null lists.
            Unsubscribe();

            m_tmpSelectionDelegates = null;
            m_tmpSelectionControls = null;

            // Disposes the choose videos kept per selection key, then drops the dictionary.
            foreach (var pair in m_addedVideos)
            {
                pair.Value.Dispose();
            }
            m_addedVideos.Clear();
            m_addedVideos = null;
            m_actionBuilder = null;
        }

        public virtual void StartScatterAnimation(SpinResult spinResult, IScattterAction action)
        {
            m_scatterAction = action;

            var winLines = spinResult.winLines;
            var game = m_game;
            // Container id comes from the Slot configuration, with "container" used when it is not
            // set.
            var componentsContainer = Scene.FindById<SceneObject>(Configuration.GetValue(ConfigurationSectionType.Slot, "container") ?? "container");

            // Resets the round state so the first choose video and the first initial video of this
            // round load their clips again.
            m_addedVideos.Clear();
            m_initialScatterVideo = null;
            m_chooseScatterVideo = null;
            
            foreach (WinLineResult result in winLines)
            {
                // Only scatter lines without a free-spin icon get choose videos.
                if (result.scatter && !IsFreeSpinWinLine(spinResult, result))
                {
                    if (IsNeedSortResultWinLine())
                    {
                        // An icon index is row * ReelsCount + column. The comparison orders icons
                        // by column ascending, then by row descending. With ReelsCount 5, the list
                        // [1, 6, 0] becomes [0, 6, 1].
                        result.icons.Sort((int firstIcon, int secondIcon) =>
                            {
                                int aIndex = firstIcon;
                                int bIndex = secondIcon;
                                int ax = aIndex % ReelsCount;
                                int ay = aIndex / ReelsCount;
                                int bx = bIndex % ReelsCount;
                                int by = bIndex / ReelsCount;                              
                                if (ax < bx)                                
                                    return -1;                                                               
                                if (ax > bx)                                
                                    return 1;                                                               
                                if (ay < by)                                
                                    return 1;                                                               
                                if (ay > by)                                
                                    return -1;                                                               
                                return 0;
                            });                        
                    }
                    
                    // Each icon gets its own videos; with the default GetSelection its position in
                    // the sorted line becomes its selection key.
                    for (int iconIndex = 0; iconIndex < result.icons.Count; iconIndex++)
                        BuildScatterAnimation(result, iconIndex, game, componentsContainer);
                }
            }
            
            // Starts every tracked video at once; the cast expects only VideoSceneObjects in the
            // list, and BuildScatterAnimation adds nothing else.
            if (IsNeedHideStartObjects())
            {
                foreach (SceneObject scatterObject in m_scatterObjectsToHide)
                {
                    ((VideoSceneObject)scatterObject).VideoPlayer.Start();
                }
            }
        }

        /// <summary>
        /// True when any icon of the line shows FreeSpinIconId in the visible reels, looked up
        /// through GetIconIdByIndex.
        /// </summary>
        public virtual bool IsFreeSpinWinLine(SpinResult spinResult, WinLineResult resultWinLine)
        {
            return resultWinLine.icons.Any(icon =>
            GetIconIdByIndex(spinResult.viewReels, icon) == FreeSpinIconId);
        }

        protected virtual bool IsNeedSortResultWinLine()
        {
            return false;
        }

        protected virtual bool IsNeedHideStartObjects()
        {
            return true;
        }

        protected virtual void BuildScatterAnimation(WinLineResult resultWinLine, int iconIndex, SlotsGame game, SceneObject components)
        {
            var icon = resultWinLine.icons[iconIndex];
            // Row is index / ReelsCount and column is index % ReelsCount; with ReelsCount 5, icon
            // 7 is column 2, row 1.
            int slotPosY = icon / ReelsCount;
            int slotPosX = icon % ReelsCount;
           
            int selection = GetSelection(resultWinLine, iconIndex);
            
            SceneObject thisIcon = GetScatterPlaceholder(slotPosX, slotPosY);
            TransformModel model = thisIcon.TransformModel;
            // Centre of the placeholder: position minus origin plus half the size. Position
            // (100,200), origin (0,0) and size 80x60 give (140,230).
            var tmpPos = model.Position - new Vector2D(model.Origin.X, model.Origin.Y) + new Vector2D(thisIcon.Size.Width / 2f, thisIcon.Size.Height / 2f);

            // Passes the stored choose player, which is null only for the first choose video of
            // the round; that one loads the clip from configuration or the default path.
            var videoChoose = new VideoSceneObject(m_game, m_scatterContentMngr, m_chooseScatterVideo);
            if (m_chooseScatterVideo == null)
            {
                videoChoose.VideoName = Configuration.GetValue(ConfigurationSectionType.Slot, "scatter_choose") ?? "slot/scatter/scatter_choose.bik";                
                videoChoose.Initialize();
                m_chooseScatterVideo = videoChoose.VideoPlayer;
            }
                
            // Selection keys must be unique within a round, because Dictionary.Add throws on a
            // repeated key.
            m_addedVideos.Add(selection, videoChoose);

            videoChoose.DrawOrder = DRAWORDER_VIDEO;
            videoChoose.VideoPlayer.Loop = true;
            var chooseDescription = m_chooseScatterVideo.VideoDescription;
            
            videoChoose.Size = new Size((int) chooseDescription.FrameWidth, (int) chooseDescription.FrameHeight);
            // Top-left corner chosen so the frame's centre lands on tmpPos; a 200x150 frame
            // centred on (140,230) is placed at (40,155).
            videoChoose.TransformModel.Position = new Vector2D((int) (tmpPos.X - chooseDescription.FrameWidth*0.5f),
                (int) (tmpPos.Y - chooseDescription.FrameHeight*0.5f));

            // Once the first touch has run, no other choose video can raise a selection, because
            // Unsubscribe removes every handler before the event is raised.
            Action<SceneObject, AbstractTouchEvent> selectionDelegate = delegate { 
                // обрабатываем нажатие на элемент и перестаём слушать TouchEvent контроллы для всех остальных
                m_scatterSelection = selection;
                Unsubscribe();
                OnSelectionScatterSlot(selection);
            };

            Utils.BuildButton(videoChoose, null, false);
            videoChoose.TouchEvent += selectionDelegate;
            
            // Recorded in matching order so Unsubscribe can detach each handler from its control;
            // the video is also tracked for cleanup.
            m_tmpSelectionDelegates.Add(selectionDelegate);
            m_tmpSelectionControls.Add(videoChoose);
            m_scatterObjectsToHide.Add(videoChoose);
                
            // With an initial video, the choose video is not added to the scene here; the initial
            // clip's Done handler adds it.
            if (IsNeedInitialVideo())
            {
                var videoInitial = new VideoSceneObject(m_game, m_scatterContentMngr, m_initialScatterVideo);
                if (m_initialScatterVideo == null)
                {
                    videoInitial.VideoName = Configuration.GetValue(ConfigurationSectionType.Slot, "scatter_initial") ?? "slot/scatter/scatter_initial.bik";
                    videoInitial.Initialize();
                    m_initialScatterVideo = videoInitial.VideoPlayer;
                }

                videoInitial.DrawOrder = DRAWORDER_VIDEO;
                videoInitial.VideoPlayer.Loop = false;

                var initialDescription = m_initialScatterVideo.VideoDescription;
            
                videoInitial.TransformModel.Position = new Vector2D((int) (tmpPos.X - initialDescription.FrameWidth*0.5f),
                    (int) (tmpPos.Y - initialDescription.FrameHeight*0.5f));
                
                videoInitial.TransformModel.CalculateWorldParams(Scene.FindById<SceneObject>("container").TransformModel);

                // The reel icon is hidden only once the initial clip starts, so the icon stays
                // visible until then.
                videoInitial.VideoPlayer.Started += () => HideReelsSceneObject(slotPosX, slotPosY);

                // After the one-shot initial clip, the choose video is added to the container and
                // the initial clip is removed and disposed; this is skipped after Dispose.
                videoInitial.VideoPlayer.Done += () =>
                {
                    if (!IsSafeToChangeScene()) return;

                    AddVideoChooseToScene(components, videoChoose);
                    m_scatterObjectsToHide.Remove(videoInitial);
                    RemoveFromMainScene(videoInitial);
                };
                
                m_scatterObjectsToHide.Add(videoInitial);
                components.AddChild(videoInitial);

                // Hides the scatter line while the videos play; ScatterFinished shows it again.
                if (m_scatterAction.Line != null)
                {
                    m_scatterAction.Line.IsVisible = false;
                }
            }
            else
            {
                // Without an initial video, the icon is hidden at once and the choose video goes
                // straight into the container.
                HideReelsSceneObject(slotPosX, slotPosY);
                components.AddChild(videoChoose);
            }
        }

        protected void OnSelectionScatterSlot(int selection)
        {
            if (OnSelectScatterSlot != null)
                OnSelectScatterSlot(this, new SelectedScatterEventArgs(selection));
        }

        /// <summary>
        /// Hides the icon both in the scatter action, when one is set, and on the reel itself.
        /// </summary>
        protected void HideReelsSceneObject(int slotPosX, int slotPosY)
        {            
            if (m_scatterAction != null)
            {
                m_scatterAction.SetIconVisible(slotPosX, slotPosY, false);
            }
            
            ReelsSceneObjects[slotPosX].SetIconVisible(slotPosY, false);       
        }
        
        private void AddVideoChooseToScene(SceneObject components, VideoSceneObject videoChoose)
        {
            components.AddChild(videoChoose);
            m_scatterObjectsToHide.Add(videoChoose);
        }

        /// <summary>
        /// Default placeholder is the reel icon placeholder at that column and row; the video is
        /// centred on it.
        /// </summary>
        protected virtual SceneObject GetScatterPlaceholder(int x, int y)
        {
            return GetIconPlaceholder(x, y);
        }

        protected virtual bool IsNeedInitialVideo()
        {
            return false;
        }

        protected virtual bool IsNeedHideLastVideo()
        {
            return false;
        }
        
        protected virtual bool IsNeedFinalVideo()
        {
            return false;
        }

        protected virtual bool IsNeedStartFinalVideo()
        {
            return true;
        }

        protected virtual bool IsNeedToHideSelectedText()
        {
            return false;
        }

        protected virtual void ChangeVideoAfterResponse(VideoSceneObject videoInitial)
        {
            
        }

        protected virtual void StopChangingVideos()
        {
            
        }

        /// <summary>
        /// Default key is the icon's position in the sorted line. ShowScatterResult reads
        /// possibleWins by this key, so an override must return valid indexes into that array.
        /// </summary>
        protected virtual int GetSelection(WinLineResult resultWinLine, int iconIndex)
        {
            return iconIndex;
        }

        public virtual void ShowScatterResult(ScatterMiniGameMessage response)
        {
            // если слот выполнил RemoveFromParent, то не нужно обрабатывать ответ от сервера
            if (!IsSafeToChangeScene())
                return;
            
            // Container for the result objects, found with the same configured id and fallback as
            // in StartScatterAnimation.
            string containerId = Configuration.GetValue(ConfigurationSectionType.Slot, "container");
            SceneObject game = Scene.FindById<SceneObject>(containerId ?? "container");
            var games = m_game;
            // Indexed by selection key; a value of -1 marks the bonus game instead of an amount.
            var possibleWins = response.possibleWins;

            string appearAnimationName = Configuration.GetValue(ConfigurationSectionType.Slot, "appearAnimation");
            // The first animation of each tween file is used: selected for the chosen slot's text,
            // notSelected for the others; both default to the same file.
            var selected = m_scatterContentMngr.Load<Evtero.Resource.Scene.V1.Animation[]>(appearAnimationName ?? "slot/scatter/appear.tween")[0];

            string appearNotSelectedAnimationName = Configuration.GetValue(ConfigurationSectionType.Slot, "appearNotSelectedAnimation");
            var notSelected = m_scatterContentMngr.Load<Evtero.Resource.Scene.V1.Animation[]>(appearNotSelectedAnimationName ?? "slot/scatter/appear.tween")[0];

            // Set only in the branch for the key equal to m_scatterSelection; the reveal sequence
            // starts from its Done handler.
            AbstractIntervalAction parallel = null;
            var actions = new List<AbstractIntervalAction>();
            bool userWonBonus = false;
            long userWin = 0;
            for (var i = 0; i < m_addedVideos.Count; i++)
            {
                // Entries are visited in the dictionary's enumeration order.
                var pair = m_addedVideos.ElementAt(i);
                VideoSceneObject chooseVideo = null;
                VideoSceneObject prevVideo = pair.Value;
                if (prevVideo != null)
                {
                    // Centre of the choose video, computed from its position and size; every
                    // result video and text is centred on it.
                    var videoPosition = prevVideo.TransformModel.Position + new Vector2D(prevVideo.Size.Width/2f, prevVideo.Size.Height/2f);
                    
                    long win = possibleWins[pair.Key];
                    bool bonusGame = win == -1;

                    // Picks the selected or not-selected configuration key; when that value is
                    // missing, this slot gets no final video.
                    string finalString = Configuration.GetValue(ConfigurationSectionType.Slot, pair.Key == m_scatterSelection ? "final_selected": "final_not_selected");
                    
                    if (IsNeedFinalVideo() && finalString != null)
                    {
                        chooseVideo = new VideoSceneObject(m_game, m_scatterContentMngr);
                        chooseVideo.VideoName = finalString;
                        chooseVideo.Initialize();
                        chooseVideo.DrawOrder = DRAWORDER_VIDEO;
                        chooseVideo.VideoPlayer.Loop = false;

                        var description = chooseVideo.VideoPlayer.VideoDescription;
                        chooseVideo.TransformModel.Position = new Vector2D(videoPosition.X - description.FrameWidth/2f,
                                                                           videoPosition.Y - description.FrameHeight/2f);

                        m_scatterObjectsToHide.Add(chooseVideo);
                        game.AddChild(chooseVideo);
                        
                        // The final video hides the choose video when it begins and joins the
                        // reveal group for every key. For the selected key its player may already
                        // have been started by the win video's Done handler.
                        AbstractIntervalAction finalVideo = new VideoAction(chooseVideo.VideoPlayer);
                        
                        finalVideo.Beginning += () => prevVideo.Visible = false;

                        actions.Add(finalVideo);
                    }

                    #region Уже выбранный слот
                    // Chosen slot: records the result, then stops the looping choose video and
                    // rewinds it to its first frame.
                    if (pair.Key == m_scatterSelection)
                    {
                        userWonBonus = bonusGame;
                        userWin = win;
                        prevVideo.VideoPlayer.Stop();
                        prevVideo.VideoPlayer.PresentFrame(0);
                        
                        var winVideo = new VideoSceneObject(games, m_scatterContentMngr);
                        string scatter_bonuswin = Configuration.GetValue(ConfigurationSectionType.Slot, "scatter_bonuswin");
                        string scatter_win = Configuration.GetValue(ConfigurationSectionType.Slot, "scatter_win");
                        // The bonus result plays the bonus-win clip, any amount plays the win
                        // clip; both paths can be configured.
                        winVideo.VideoName = !bonusGame ? (scatter_win ?? "slot/scatter/scatter_win.bik") : (scatter_bonuswin ?? "slot/scatter/scatter_bonuswin.bik");
                        winVideo.Initialize();
                        winVideo.DrawOrder = DRAWORDER_VIDEO;
                        winVideo.VideoPlayer.Loop = false;
                        var winDescription = winVideo.VideoPlayer.VideoDescription;
                        winVideo.TransformModel.Position = new Vector2D(videoPosition.X - winDescription.FrameWidth/2f,
                                                                      videoPosition.Y - winDescription.FrameHeight/2f);

                        m_scatterObjectsToHide.Add(winVideo);
                        game.AddChild(winVideo);

                        AbstractIntervalAction winVideoAction = new VideoAction(winVideo.VideoPlayer);
                        
                        winVideoAction.Beginning += () =>
                        {
                            prevVideo.SetVisibility(false);
                            if(OnChooseAnimationStarted != null)
                                OnChooseAnimationStarted(this, EventArgs.Empty);
                        };

                        var closureChooseVideo = chooseVideo;

                        // After the win video, the selected text can be hidden. Then the final
                        // video, if any, removes the win video when it starts. With
                        // IsNeedHideLastVideo, the choose video is shown again and the win video
                        // is removed at once.
                        winVideoAction.Done += () =>
                        {
                            // если слот успел сделать RemoveFromParent, то ничего делать не нужно
                            if (!IsSafeToChangeScene())
                                return;

                            if (IsNeedToHideSelectedText())
                            {
                                BitmapTextSceneObject text = Scene.FindById<BitmapTextSceneObject>("scatterSelected.text");
                                if (text != null)
                                    text.SetVisibility(false);
                            }
                            
                            if (closureChooseVideo != null)
                            {
                                closureChooseVideo.VideoPlayer.Started += () =>
                                {
                                    m_scatterObjectsToHide.Remove(winVideo);
                                    RemoveFromMainScene(winVideo);
                                };

                                if (IsNeedStartFinalVideo())
                                {
                                    closureChooseVideo.VideoPlayer.Start();
                                }
                            }

                            if (IsNeedHideLastVideo())
                            {
                                prevVideo.SetVisibility(true);
                                m_scatterObjectsToHide.Remove(winVideo);
                                RemoveFromMainScene(winVideo);
                            }
                        };
                        // A bonus result plays only the video; an amount also shows its text
                        // through CreateWinVideoAction.
                        if (bonusGame)
                        {
                            parallel = winVideoAction;
                        }
                        else
                        {
                            var textAppear = MakeTextAppear(StringFormater.StringSeparatedByCommaFromNumber(win), true, selected, game, videoPosition);

                            parallel = CreateWinVideoAction(winVideoAction, textAppear);
                        }
                    }
                    #endregion

                    #region Не выбранный слот
                    else
                    {
                        // Other slots: a hook may change their video. A bonus result there gets a
                        // banner video, an amount gets its text with the not-selected animation,
                        // and both wait in the reveal group.
                        ChangeVideoAfterResponse(prevVideo);
                        if (bonusGame)
                        {                            
                            var loseVideo = new VideoSceneObject(games, m_scatterContentMngr);
                            string s = Configuration.GetValue(ConfigurationSectionType.Slot, "scatter_bonus_not_selected");
                            loseVideo.VideoName = s ?? "slot/scatter/scatter_bonus_not_selected.bik";
                            loseVideo.Initialize();
                            loseVideo.DrawOrder = DRAWORDER_VIDEO;
                            loseVideo.VideoPlayer.Loop = false;

                            var loseDescription = loseVideo.VideoPlayer.VideoDescription;
                            loseVideo.TransformModel.Position = new Vector2D(videoPosition.X - loseDescription.FrameWidth/2f,
                                                                           videoPosition.Y - loseDescription.FrameHeight/2f);

                            m_scatterObjectsToHide.Add(loseVideo);
                            game.AddChild(loseVideo);

                            AbstractIntervalAction losingVideoAction = new VideoAction(loseVideo.VideoPlayer);

                            // баннер проигрыша бонуса
                            actions.Add(losingVideoAction);
                        }
                        else
                        {
                            var losingTextAppearAction = MakeTextAppear(StringFormater.StringSeparatedByCommaFromNumber(win), false, notSelected, game, videoPosition);

                            actions.Add(losingTextAppearAction);
                        } 
                    }
                    #endregion
                }
            }
            
            // Pause after the reveals, taken from GetFinalDelay (2000 ms by default).
            var finalActionDelay = new EmptyIntervalAction(0)
            {
                DurationInMilliseconds = GetFinalDelay()
            };
            
            AbstractIntervalAction finalParallel = new ParallelInterval(actions);
            // All reveals play together, then the delay runs, then ScatterFinished is called.
            var resultingAction = new SequenceInterval( finalParallel, finalActionDelay);

            // Order: the selected slot's action plays alone, and the reveal sequence starts only
            // after it finishes. A 3000 ms win video is followed by the reveals and then a 2000 ms
            // pause.
            parallel.Done += () =>
            {
                StopChangingVideos();
                AddActivator(new ActionActivator(games.FramePulse, resultingAction), true);
            };
            resultingAction.Done += () => ScatterFinished(userWonBonus, userWin, response);
            
            AddActivator(new ActionActivator(games.FramePulse, parallel), true);
        }
        
        protected virtual int GetFinalDelay()
        {
            return 2000;
        }

        /// <summary>
        /// The win video and the text run together, with the text starting 1000 ms after the video.
        /// </summary>
        protected virtual AbstractIntervalAction CreateWinVideoAction(AbstractIntervalAction winVideoAction, AbstractIntervalAction textAppear)
        {
            var delay = new EmptyIntervalAction(0)
            {
                DurationInMilliseconds = DRAWORDER_VIDEO
            };

            return new ParallelInterval(
                winVideoAction,
                new SequenceInterval(delay, textAppear));
        }

        /// <summary>
        /// The selected text gets the id "scatterSelected.text" so the win video's Done handler can
        /// find and hide it. It also gets its own default font, but both branches read the same
        /// freespinsFont key, so a configured font applies to both.
        /// </summary>
        private AbstractIntervalAction MakeTextAppear(string text, bool userSelection, Animation animAppear, SceneObject components, Vector2D refCenter)
        {
            BitmapTextSceneObject textSceneObject = null;
            if(userSelection)
            {
                string freespinsFont = Configuration.GetValue(ConfigurationSectionType.Font, "freespinsFont");
                textSceneObject = new BitmapTextSceneObject(m_game, m_scatterContentMngr) { FontName = freespinsFont ?? "slot/scatter/free_spins_selection.fnt" };
                
                textSceneObject.Id = "scatterSelected.text";
            }

            if (textSceneObject == null)
            {
                string freespinsFont = Configuration.GetValue(ConfigurationSectionType.Font, "freespinsFont");
                textSceneObject = new BitmapTextSceneObject(m_game, m_scatterContentMngr) { FontName = freespinsFont ?? "slot/scatter/free_spins.fnt" };
            }
            
            textSceneObject.TextLineRenderer.HorizontalAlignment = HAlignment.Center;
            textSceneObject.TextLineRenderer.VerticalAlignment = VAlignment.Center;
            textSceneObject.TextRenderer.Text = text;
            textSceneObject.TransformModel.Scale = GetScale(text);
            // The wrapper's draw order is 100 below int.MaxValue, far above the videos' 1000. It
            // is centred on refCenter and stays hidden until the animation begins.
            var winTextWrapper = new SceneObject(m_game) { DrawOrder = 2147483547 };
            
            winTextWrapper.TransformModel.Position = new Vector2D(refCenter.X, refCenter.Y);
            winTextWrapper.AddChild(textSceneObject);
            winTextWrapper.SetVisibility(false);
            m_scatterObjectsToHide.Add(winTextWrapper);
            components.AddChild(winTextWrapper);

            // The appear animation runs on the wrapper, not on the text inside it.
            AbstractIntervalAction textAppear = m_actionBuilder.BuildAction(winTextWrapper, animAppear);
            textAppear.Beginning += () => winTextWrapper.SetVisibility(true);

            return textAppear;
        }

        protected virtual void ScatterFinished(bool wonBonusGame, long totalWin, ScatterMiniGameMessage response)
        {
            if (!IsSafeToChangeScene())
                return;

            // шустро все очищаем
            List<SceneObject> scatterObjects = m_scatterObjectsToHide;
            // Makes every icon on every reel visible again, covering the icons hidden by
            // HideReelsSceneObject.
            foreach (ReelSceneObject reelSceneObject in ReelsSceneObjects)
            {
                for (int i = 0; i < IconsCount; i++)
                {
                    reelSceneObject.SetIconVisible(i, true);
                }
            }
            
            if (m_scatterAction.Line != null)
            {
                m_scatterAction.Line.IsVisible = true;
                m_scatterAction.SetIconsVisible(true);
            }
            
            // Removes and disposes every tracked object, then empties the list for the next round.
            foreach (SceneObject scatterObject in scatterObjects)
            {
                RemoveFromMainScene(scatterObject);
            }
            scatterObjects.Clear();

            if (OnScatterFinished != null)
                OnScatterFinished(this, new ScatterFinishedEventArgs(wonBonusGame, totalWin, response));
        }

        /// <summary>
        /// Detaches each handler from its paired control, then clears both lists. The null checks
        /// cover the lists that Dispose sets to null.
        /// </summary>
        private void Unsubscribe()
        {
            if (m_tmpSelectionDelegates != null && m_tmpSelectionControls != null)
            {
                for (int i = 0; i < m_tmpSelectionDelegates.Count; i++)
                {
                    m_tmpSelectionControls[i].TouchEvent -= m_tmpSelectionDelegates[i];
                }
            }
            if (m_tmpSelectionDelegates != null)
                m_tmpSelectionDelegates.Clear();
            
            if (m_tmpSelectionControls != null)
                m_tmpSelectionControls.Clear();
        }

        protected bool IsSafeToChangeScene()
        {
            return !m_disposed;
        }

        /// <summary>
        /// Detaches the object from its parent, or from the scene root when it has none, then
        /// disposes it unless asked not to; does nothing after Dispose.
        /// </summary>
        private void RemoveFromMainScene(SceneObject sceneObject, bool dispose = true)
        {
            if (m_disposed)
                return;
            
            if (sceneObject != null)
            {
                if (sceneObject.Parent != null)
                {
                    sceneObject.Parent.RemoveChild(sceneObject, ComponentRemoveMode.Remove);
                }
                else
                {
                    Scene.RemoveChild(sceneObject, ComponentRemoveMode.Remove);
                }

                if (dispose)
                    sceneObject.Dispose();
            }
        }
        
        public virtual void OnScatterAppeared(int reelIndex)
        {
        }

        /// <summary>
        /// Null or empty text gets full size; "12,500" has 6 characters and gets 0.8.
        /// </summary>
        protected Vector2D GetScale(string text)
        {
            if (string.IsNullOrEmpty(text) || text.Length <= 3)
            {
                return m_textScales[0];
            }

            if (text.Length <= 5)
            {
                return m_textScales[1];
            }

            if (text.Length <= 7)
            {
                return m_textScales[2];
            }

            return m_textScales[3];
        }

        private int GetIconIdByIndex(List<List<int>> viewReels, int index)
        {
            int slotPosX = index % ReelsCount;
            int slotPosY = index / ReelsCount;
            // viewReels is indexed by row, then column; with ReelsCount 5, index 7 reads
            // viewReels[1][2].
            return viewReels[slotPosY][slotPosX];
        }
    }
}
