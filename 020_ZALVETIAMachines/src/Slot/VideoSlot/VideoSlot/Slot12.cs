/*
 * Runs the free-spins mode of a reel slot on top of the base video slot. It loads a separate
 * free-spins scene with one cannon per reel, swaps three icon renderers for free-spins versions,
 * and plays intro and outro background videos. SetFreeSpinsMode(true) starts the intro sequence
 * (background video, cannon move, footer dim) and then raises FreeSpinsIntroFininshed;
 * PlayFreeSpinIconsAnimations fires a cannon and a blast at each special wild cell and turns that
 * cell into the replacement icon. SetFreeSpinsMode(false) prepares the outro, which
 * OnFreeSpinsPopupClosed starts and which ends by raising FreeSpinsOutroFininshed. Load creates
 * the sprite arrays only when they are null, and Unload disposes their frame sheets and nulls them
 * so the next Load builds them again.
 */
#region

using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Media;
using Evtero.Renderers;
using Evtero.Resource.Scene.V1;
using Evtero.Scene.V1;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Scene.V2;
using Evtero.Sprite;
using Evtero.Video;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;

#endregion

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
    public class Slot12 : ZALVETIA.Machines.VideoSlot.VideoSlot.Slot
    {
        /// <summary>
        /// Icon id that PlayFreeSpinIconsAnimations looks for in the view grid to fire a cannon. It
        /// is also the m_icons index that is exchanged with m_additionalIcons[2], and 3 - 2 = 1 is
        /// the index exchanged with m_additionalIcons[1].
        /// </summary>
        private const int FREE_SPINS_SPECIAL_WILD_ICON_ID = 3;
        /// <summary>
        /// Icon id written into a cell once it has been shot or marked by the server. It is also
        /// the m_icons index exchanged with m_additionalIcons[0].
        /// </summary>
        private const int FREE_SPINS_WILD_REPLACEMENT_ICON_ID = 2;
        /// <summary>
        /// Value in SpinResult.extraIconsStatus that marks a cell which Stop rewrites to the
        /// replacement icon.
        /// </summary>
        private const int FREE_SPINS_WILD_WON_EXTRAICON_ID = 2;

        private bool m_freeSpinsRunning;
        /// <summary>
        /// Set when SwitchFreeSpinsIcons has exchanged the renderers. Because the switch is a plain
        /// exchange, a second one would undo it, and this flag stops that from happening inside one
        /// mode.
        /// </summary>
        private bool m_freeSpinsIconsSwitched;
        /// <summary>
        /// Holds the free-spins scene. After Init(StartGameResponse) this is a wrapper container
        /// around it, and the wrapper is what gets added to and removed from the root scene.
        /// </summary>
        private SceneObject m_freeSpinsScene;
        private SceneObject m_mainSceneContainer;

        /// <summary>
        /// One border renderer per m_icons entry, passed to every reel through SetExtraSprites
        /// while free spins run.
        /// </summary>
        private SpriteRenderer[] m_freeSpinsIconBackgrnds;
        /// <summary>
        /// One border sprite object per reel cell (ReelsCount * IconsCount). Element i is parented
        /// to m_iconPlaceholders[i] during the intro and outro videos.
        /// </summary>
        private SpriteSceneObject[] m_freeSpinsIconSprScObjcts;

        /// <summary>
        /// Icon placeholders in reel-major order, so index = reel * IconsCount + row. This order is
        /// what pairs them with m_freeSpinsIconSprScObjcts.
        /// </summary>
        private List<SceneObject> m_iconPlaceholders;

        private AbstractIntervalAction m_freeSpinsCannonMoveAction;
        /// <summary>
        /// One shot action per reel. Each is reused on every free-spins round and wrapped fresh for
        /// each shot.
        /// </summary>
        private AbstractIntervalAction[] m_freeSpinsCannonShotActions;
        /// <summary>
        /// The outro background-video action built by SetFreeSpinsMode(false) and started later by
        /// OnFreeSpinsPopupClosed.
        /// </summary>
        private AbstractIntervalAction m_freeSpinsFinishAction;
        private AbstractIntervalAction m_freeSpinsFooterDimAction;
        /// <summary>
        /// Three free-spins icon renderers that SwitchFreeSpinsIcons exchanges with entries 2, 1
        /// and 3 of m_icons.
        /// </summary>
        private SpriteRenderer[] m_additionalIcons;
        /// <summary>
        /// A single blast video, shared by every shot and moved to each target cell before it
        /// plays.
        /// </summary>
        private VideoSceneObject m_freeSpinsBlastVideo;
        private VideoSceneObject[] m_freeSpinsCannonShotVideos;
        /// <summary>
        /// The shot video of the cannon that is firing now, kept so Pause can reach it. It is null
        /// between shots.
        /// </summary>
        private VideoSceneObject m_freeSpinsCurrCannonShotVideo;
        /// <summary>
        /// Activator of the running cannon sequence, kept so Pause can pause it. It is cleared when
        /// the sequence ends.
        /// </summary>
        private ActionActivator m_freeSpinsActvtr;
        private const string BORDER_SPRITE_NAME = "slot/_i_machinefree.spr";
        /// <summary>
        /// Three hidden highlight sprites under the main container, placed by AddBonusBackgrnd.
        /// Unload leaves them in place and only Dispose releases them.
        /// </summary>
        private List<SpriteSceneObject> m_bonusBackgrnds = new List<SpriteSceneObject>();

        private const int m_bonusCountIcons = 3;

        public event Action FreeSpinsIntroFininshed;
        public event Action FreeSpinsOutroFininshed;


        /// <summary>
        /// Scatter video player, created lazily by FillVideos the first time a free-spins scatter
        /// line needs it.
        /// </summary>
        private VideoPlayer m_freeSpinsScatterPlayer;

        public SceneObject FreeSpinsScene
        {
            get { return m_freeSpinsScene; }
        }


        public Slot12(SlotsGame game, IContentManager commonContentManager, IDispatcher dispatcher)
            : base(game, commonContentManager, dispatcher)
        {
        }

        public override void Init(string packageName, int gameSubTypeId)
        {
            // The base class loads the common resources and scene before this method looks up
            // "container" and builds the free-spins scene.
            base.Init(packageName, gameSubTypeId);

            var commonResources = td;
            m_mainSceneContainer = Scene.FindById<SceneObject>("container");
            var sb = new SceneBuilder();
            // Builds the free-spins scene from its resource. It is not yet attached anywhere;
            // SetFreeSpinsMode adds it to the root scene when the intro background video finishes.
            m_freeSpinsScene = sb.BuildScene(m_game, commonResources,
                commonResources.Load<SceneResource>("slot/free-spins/scene.object"));
        }

        public override void Init(StartGameResponse config, int subGameId)
        {
            base.Init(config, subGameId);

            // Wraps the free-spins scene in a container that copies the position and size of the
            // slot scene's parent, so the scene lines up with the reels once it is attached to the
            // root scene.
            var parentTransformModel = Scene.Parent.TransformModel;

            var childScene = m_freeSpinsScene;
            // The scene root is found under either the full resource path or the short id, and the
            // first one found supplies the size.
            var origSize = (childScene.FindById<SceneObject>("slot/free-spins/scene.object") ??
                             childScene.FindById<SceneObject>("scene.object")).Size;
            childScene.Size = new Size(origSize.Width, origSize.Height);
            var sceneContainer = new SceneObject(m_game);
            sceneContainer.TransformModel.Position = new Vector2D(parentTransformModel.Position.X, parentTransformModel.Position.Y);
            sceneContainer.Size = new Size(Scene.Parent.Size.Width, Scene.Parent.Size.Height);
            sceneContainer.AddChild(childScene);
            m_freeSpinsScene = sceneContainer;

            // For each reel this collects cannon_<i>'s shot actions as one parallel action, its
            // move actions (trying the full path id first, then the short id), and its first gun
            // video. All move actions of all reels are merged into one parallel move action.
            var sa = new AbstractIntervalAction[ReelsCount];
            var mvsa = new List<AbstractIntervalAction>();
            var vids = new VideoSceneObject[ReelsCount];
            for (var i = 0; i < ReelsCount; i++)
            {
                var cannonObject = childScene.FindById<SceneObject>("cannon_" + i);
                sa[i] = new ParallelInterval(Utils.GetObjectActions(cannonObject, "cannon_shot"));
                var moveActions = Utils.GetObjectActions(cannonObject, "slot/free-spins/cannon_move");
                if (moveActions.Count == 0)
                {
                    moveActions = Utils.GetObjectActions(cannonObject, "cannon_move");
                }

                mvsa.AddRange(moveActions);
                // Takes element [0], so each cannon must contain at least one video with this
                // exact name.
                vids[i] = GetVideos(cannonObject, "slot/free-spins/gun.bik")[0];
            }

            m_freeSpinsCannonShotActions = sa;
            m_freeSpinsCannonMoveAction = new ParallelInterval(mvsa);
            m_freeSpinsFooterDimAction = new ParallelInterval(Utils.GetObjectActions(childScene, "dimmed"));
            m_freeSpinsCannonShotVideos = vids;
            // Reads m_freeSpinsIconSprScObjcts.Length, so Load must already have created that
            // array.
            var v = new List<SceneObject>(m_freeSpinsIconSprScObjcts.Length);
            // Every placeholder after the first gets the first placeholder's draw order. The fake
            // borders and temporary videos placed in them therefore share one draw level.
            int? initRendrOrdr = null;
            foreach (var reelSceneObject in ReelsSceneObjects)
            {
                for (var i = 0; i < IconsCount; i++)
                {
                    var iconContainer = reelSceneObject.GetIconPlaceholder(i);
                    v.Add(iconContainer);
                    if (!initRendrOrdr.HasValue)
                    {
                        initRendrOrdr = iconContainer.DrawOrder;
                    }
                    else
                    {
                        iconContainer.DrawOrder = initRendrOrdr.Value;
                    }
                }
            }

            m_iconPlaceholders = v;
        }

        public bool GetFreespinsRunning()
        {
            return m_freeSpinsRunning;
        }

        public override void Load()
        {
            base.Load();
            // Each block below builds its array only while it is null. Calling Load again after
            // Unload rebuilds what Unload released and reuses the rest.
            var res = td;

            var g = m_game;

            if (m_additionalIcons == null)
            {
                // Loads three extra icon sheets whose names are built from i + 13 with two digits:
                // "slot/_i_13.spr", "slot/_i_14.spr" and "slot/_i_15.spr".
                var arr = new SpriteRenderer[3];

                for (var i = 0; i < arr.Length; i++)
                {
                    var sr = new SpriteRenderer {SpriteFrameSheet = res.Load<SpriteFrameSheet>("slot/_i_" + (i + 13).ToString("D2") + ".spr")};

                    arr[i] = sr;
                }

                m_additionalIcons = arr;
            }
            if (m_freeSpinsIconSprScObjcts == null)
            {
                var arr = new SpriteSceneObject[ReelsCount*IconsCount];

                for (var i = 0; i < arr.Length; i++)
                {
                    var b = new SpriteSceneObject(g, res)
                    {
                        SpriteName = BORDER_SPRITE_NAME
                    };
                    b.Initialize();

                    arr[i] = b;
                }
                m_freeSpinsIconSprScObjcts = arr;
            }

            // When free spins were already running at load time, this re-initialises the
            // free-spins scene, exchanges the freshly loaded icons again and replays the cannon
            // move action.
            if (m_freeSpinsRunning)
            {
                ////////////Switch icons//////////////
                ///////////And spawn cannon///////////
                m_freeSpinsScene.Initialize();

                // The flag is reset first so the exchange happens even if it was done before the
                // reload.
                m_freeSpinsIconsSwitched = false;
                SwitchFreeSpinsIcons();
                AddActivator(new ActionActivator(m_game.FramePulse, m_freeSpinsCannonMoveAction), true);
            }
            // Built only once m_icons exists, with one border renderer per icon that shares a
            // single loaded sheet.
            if ((m_freeSpinsIconBackgrnds == null) && (m_icons != null))
            {
                var arr = new SpriteRenderer[m_icons.Length];
                var sf = res.Load<SpriteFrameSheet>(BORDER_SPRITE_NAME);
                for (var i = 0; i < arr.Length; i++)
                {
                    arr[i] = new SpriteRenderer {SpriteFrameSheet = sf};
                }
                m_freeSpinsIconBackgrnds = arr;
            }

            // Because Unload does not clear this list, the three highlight sprites are created and
            // added to the main container only once.
            if (m_bonusBackgrnds.Count == 0)
            {
                const int COUNT_BACKGRNDS = 3;
                for (var i = 0; i < COUNT_BACKGRNDS; i++)
                {
                    var ssc = new SpriteSceneObject(g, res) {SpriteName = BORDER_SPRITE_NAME};
                    ssc.Visible = false;
                    m_bonusBackgrnds.Add(ssc);
                    m_mainSceneContainer.AddChild(ssc);
                }
            }
        }

        public override void Unload()
        {
            base.Unload();

            // Releases frame sheets and nulls the arrays so that the next Load recreates them. The
            // bonus highlight sprites and the videos are kept until Dispose.
            if (m_freeSpinsScene != null)
            {
                m_freeSpinsScene.Deinitialize();
            }
            if (m_additionalIcons != null)
            {
                foreach (var t in m_additionalIcons)
                {
                    if ((t != null) && (t.SpriteFrameSheet != null))
                    {
                        t.SpriteFrameSheet.Dispose();
                        t.SpriteFrameSheet = null;
                    }
                }
                m_additionalIcons = null;
            }
            if (m_freeSpinsIconSprScObjcts != null)
            {
                foreach (var t in m_freeSpinsIconSprScObjcts)
                {
                    if (t != null)
                    {
                        if (t.SpriteRenderer.SpriteFrameSheet != null)
                        {
                            t.SpriteRenderer.SpriteFrameSheet.Dispose();
                            t.SpriteRenderer.SpriteFrameSheet = null;
                        }
                    }
                }
                m_freeSpinsIconSprScObjcts = null;
            }
            if (m_freeSpinsIconBackgrnds != null)
            {
                foreach (var t in m_freeSpinsIconBackgrnds)
                {
                    if (t.SpriteFrameSheet != null)
                    {
                        t.SpriteFrameSheet.Dispose();
                    }
                    t.SpriteFrameSheet = null;
                }
                m_freeSpinsIconBackgrnds = null;
            }   
        }
        /// <summary>
        /// Pauses or resumes the three things that run on their own during free spins: the cannon
        /// sequence activator, the blast video and the shot video in progress.
        /// </summary>
        public void Pause(bool pause)
        {
            if (m_freeSpinsActvtr != null)
            {
                m_freeSpinsActvtr.Pause = pause;
            }
            if (m_freeSpinsBlastVideo != null)
            {
                m_freeSpinsBlastVideo.VideoPlayer.Pause = pause;
            }
            if (m_freeSpinsCurrCannonShotVideo != null)
            {
                m_freeSpinsCurrCannonShotVideo.VideoPlayer.Pause = pause;
            }
        }

        /// <summary>
        /// Exchanges three renderers: m_additionalIcons[0] with m_icons[2], [1] with m_icons[1],
        /// and [2] with m_icons[3]. A later exchange with the flag reset puts the original
        /// renderers back, which is how SetFreeSpinsMode(false) restores the normal icons. Nothing
        /// happens if either array is null.
        /// </summary>
        private void SwitchFreeSpinsIcons()
        {
            if (m_freeSpinsIconsSwitched)
            {
                return;
            }
            if ((m_icons != null) && (m_additionalIcons != null))
            {
                var swap = m_additionalIcons[0];
                m_additionalIcons[0] = m_icons[FREE_SPINS_WILD_REPLACEMENT_ICON_ID];
                m_icons[FREE_SPINS_WILD_REPLACEMENT_ICON_ID] = swap;
                swap = m_additionalIcons[1];
                m_additionalIcons[1] = m_icons[FREE_SPINS_SPECIAL_WILD_ICON_ID - 2];
                m_icons[FREE_SPINS_SPECIAL_WILD_ICON_ID - 2] = swap;
                swap = m_additionalIcons[2];
                m_additionalIcons[2] = m_icons[FREE_SPINS_SPECIAL_WILD_ICON_ID];
                m_icons[FREE_SPINS_SPECIAL_WILD_ICON_ID] = swap;
                m_freeSpinsIconsSwitched = true;
            }
        }

        public override void Stop(SpinResult result, bool force)
        {
            // Before the base class stops the reels, free-spins results are changed in place.
            // Every cell whose extra status equals 2 gets icon id 2 in viewReels. Both lists are
            // indexed [reelInd][iconInd], so the base class stops on the replaced icons.
            if (m_freeSpinsRunning)
            {
                SwitchFreeSpinsIcons();
                if (result != null)
                {
                    var extraIconsStatus = result.extraIconsStatus;
                    if (extraIconsStatus != null)
                    {
                        var viewReels = result.viewReels;
                        for (var reelInd = 0; reelInd < extraIconsStatus.Count; reelInd++)
                        {
                            var extraIcons = extraIconsStatus[reelInd];
                            var reelView = viewReels[reelInd];
                            for (var iconInd = 0; iconInd < extraIcons.Count; iconInd++)
                            {
                                if (extraIcons[iconInd] == FREE_SPINS_WILD_WON_EXTRAICON_ID)
                                {
                                    reelView[iconInd] = FREE_SPINS_WILD_REPLACEMENT_ICON_ID;
                                }
                            }
                        }
                    }
                }
            }
            base.Stop(result, force);
        }

        public void HideBonusBackgrounds()
        {
            foreach (var b in m_bonusBackgrnds)
            {
                b.Visible = false;
            }
        }


        protected override void FillVideos(ref List<IDrawableIcon> videos, int icon, int pos, WinLineResult resultWinLine, List<List<int>> viewReels)
        {
            // During free spins, only scatter and bonus lines get animations; the cells of other
            // lines get a static sprite. Outside free spins the base behaviour applies.
            if (m_freeSpinsRunning)
            {
                if (resultWinLine.scatter || resultWinLine.bonus)
                {
                    IconVideo video;
                    // Converts the flat cell index into a column and a row. With 5 reels, pos 7
                    // gives x = 7 % 5 = 2 and y = 7 / 5 = 1.
                    var posX = pos%ReelsCount;
                    var posY = pos/ReelsCount;

                    // Icon 1 uses the dedicated scatter video player, and every other icon uses
                    // the normal icon video.
                    if (icon == 1)
                    {
                        if (m_freeSpinsScatterPlayer == null)
                        {
                            LoadFreeSpinsScatterVideo();
                        }

                        video = CreateFreeSpinsScatterVideo(icon, posX, posY);
                    }
                    else
                    {
                        video = CreateIconVideo(icon, pos);
                    }


                    // The highlight border is added only when a video was actually created.
                    if (video != null)
                    {
                        AddBonusBackgrnd(posX, posY, resultWinLine.scatter);
                        videos.Add(video);
                    }
                }
                else
                {
                    videos.Add(CreateSpriteIcon(icon, pos));
                }
            }
            else
            {
                base.FillVideos(ref videos, icon, pos, resultWinLine, viewReels);
            }
        }

        /// <summary>
        /// Places the video at the cell's world position plus IconsOffsets[1], the offset entry
        /// that has the same index as the icon id 1 this method is called for.
        /// </summary>
        protected IconVideo CreateFreeSpinsScatterVideo(int icon, int x, int y)
        {
            var spritePos = ReelsSceneObjects[x].GetIconWorldPosition(y) + IconsOffsets[1];

            return new IconVideo(m_freeSpinsScatterPlayer, m_game, icon, x, y, spritePos);
        }
        /// <summary>
        /// Chooses one of the three highlight sprites from the column. For scatter, x / 2 maps
        /// columns 0, 2 and 4 to 0, 1 and 2; otherwise x - 1 maps columns 1, 2 and 3 to 0, 1 and 2.
        /// The result must fall in 0..2.
        /// </summary>
        private void AddBonusBackgrnd(int x, int y, bool scatter)
        {
            var iconSceneObject = GetIconPlaceholder(x, y);
            if(scatter)
            {
                x /= 2;
            }
            else
            {
                x -= 1;
            }
            var sz = iconSceneObject.Size;
            // Centres the highlight on the cell. The position is the placeholder position plus
            // half its size, and the origin is half the first frame's size. For an 80x60 cell at
            // (100, 50) the sprite centre lands at (140, 80).
            m_bonusBackgrnds[x].TransformModel.Position = iconSceneObject.TransformModel.Position + new Vector2D(sz.Width/2f, sz.Height/2f);
            var renderer = m_bonusBackgrnds[x].SpriteRenderer;
            var w = renderer.SpriteFrameSheet.FrameArray[0].Dimension.Width;
            var h = renderer.SpriteFrameSheet.FrameArray[0].Dimension.Height;
            m_bonusBackgrnds[x].TransformModel.Origin = new Vector2D(w/2f, h/2f);
            // Drawn one level below the icon so the icon stays on top of its border.
            m_bonusBackgrnds[x].DrawOrder = iconSceneObject.DrawOrder - 1;
            m_bonusBackgrnds[x].Visible = true;
        }

        /// <summary>
        /// If the stream cannot be opened, the player stays null and the next scatter line tries to
        /// load it again.
        /// </summary>
        private void LoadFreeSpinsScatterVideo()
        {
            const string SCATTER_VIDEO = "slot/7 spins.bik";
            var scatterVideoStream = td.OpenStream(SCATTER_VIDEO);
            if (scatterVideoStream != null)
            {
                var scatterVideoData = m_game.MediaProviders.GetProvider<IVideoDecoderProvider>().GetVideoDecoder(scatterVideoStream);
                m_freeSpinsScatterPlayer = new VideoPlayer(m_game.Platform, m_game.FramePulse, scatterVideoData);
            }            
        }

        public void SetFreeSpinsMode(bool freeSpins, SceneObject rootScene, SoundManager sounds)
        {
            var g = m_game;
            // Entering or leaving, the flag is reset so that exactly one exchange follows: Stop
            // performs it during free spins, and the else branch below performs it on exit to
            // restore the normal icons.
            m_freeSpinsRunning = freeSpins;
            m_freeSpinsIconsSwitched = false;
            var iconPlaceholders = m_iconPlaceholders;
            var fakeIcons = m_freeSpinsIconSprScObjcts;
            // A temporary background video is created on every call, placed in the first
            // placeholder and disposed when its action finishes.
            var tempVideo = new VideoSceneObject(m_game, td);
            var videoPlaceholder = iconPlaceholders[0];
            if (freeSpins)
            {
                if (m_freeSpinsBlastVideo == null)
                {
                    // The blast video is created only once per free-spins round. It is sized to
                    // its frame, centred by its origin, drawn above everything with int.MaxValue,
                    // kept hidden until a shot and attached to the main container.
                    m_freeSpinsBlastVideo = new VideoSceneObject(g, td)
                    {
                        VideoName = "slot/video_15.bik"
                    };

                    m_freeSpinsBlastVideo.Initialize();
                    m_freeSpinsBlastVideo.VideoPlayer.Loop = false;
                    m_freeSpinsBlastVideo.TextureRenderer.StretchMode = StretchMode.Fit;
                    m_freeSpinsBlastVideo.Size = new Size((int) m_freeSpinsBlastVideo.VideoPlayer.VideoDescription.FrameWidth,
                        (int) m_freeSpinsBlastVideo.VideoPlayer.VideoDescription.FrameHeight);
                    m_freeSpinsBlastVideo.TransformModel.Origin = new Vector2D(m_freeSpinsBlastVideo.Size.Width*0.5f, m_freeSpinsBlastVideo.Size.Height*0.5f);
                    m_freeSpinsBlastVideo.DrawOrder = int.MaxValue;
                    m_freeSpinsBlastVideo.Visible = false;

                    m_mainSceneContainer.AddChild(m_freeSpinsBlastVideo);
                }

                tempVideo.VideoName = "slot/free-spins/bg_up.bik";
                tempVideo.Initialize();
                tempVideo.VideoPlayer.Loop = false;

                videoPlaceholder.AddChild(tempVideo);
                // Fake borders are drawn one level under the temporary video so they show through
                // while it plays.
                var iconTempBackDrawOrder = tempVideo.DrawOrder - 1;

                var bgVideoAct = new VideoAction(tempVideo.VideoPlayer);
                // The Scene null checks stop any scene work once the slot has lost its scene while
                // the video was still running.
                bgVideoAct.Beginning += () =>
                {
                    if (Scene == null)
                    {
                        return;
                    }
                    sounds.PlayStreamedSound("free_spins_start_end");

                    AddFakeIconsBackgrnds(iconPlaceholders, fakeIcons, iconTempBackDrawOrder);
                };
                // When the intro video finishes, the free-spins scene is attached to the root
                // scene and every reel gets the border renderers as extra sprites.
                bgVideoAct.Done += () =>
                {
                    videoPlaceholder.RemoveChild(tempVideo);
                    tempVideo.Dispose();

                    if (Scene == null)
                    {
                        return;
                    }

                    rootScene.AddChild(m_freeSpinsScene);

                    foreach (var reelSceneObject in ReelsSceneObjects)
                    {
                        reelSceneObject.SetExtraSprites(m_freeSpinsIconBackgrnds);
                    }
                };
                // The intro runs in order: background video, then the merged cannon move, then the
                // footer dim. Only after all three does it remove the fake borders and raise
                // FreeSpinsIntroFininshed.
                var activateFreeSpinsSceneSeq = new SequenceInterval(bgVideoAct, m_freeSpinsCannonMoveAction,
                    m_freeSpinsFooterDimAction);
                activateFreeSpinsSceneSeq.Done += () =>
                {
                    if (Scene != null)
                    {
                        RemoveFakeIconsBackgrnds(iconPlaceholders, fakeIcons);
                    }
                    FreeSpinsIntroFininshed();
                };
                AddActivator(new ActionActivator(m_game.FramePulse, activateFreeSpinsSceneSeq), true);
            }
            else
            {
                // Exchanges the renderers back to the normal icons and releases the shared blast
                // video; the next free-spins entry creates it again.
                SwitchFreeSpinsIcons();
                m_mainSceneContainer.RemoveChild(m_freeSpinsBlastVideo);
                m_freeSpinsBlastVideo.Dispose();
                m_freeSpinsBlastVideo = null;

                tempVideo.VideoName = "slot/free-spins/bg_down.bik";
                tempVideo.Initialize();
                tempVideo.VideoPlayer.Loop = false;

                videoPlaceholder.AddChild(tempVideo);
                var iconTempBackDrawOrder = tempVideo.DrawOrder - 1;

                var bgVideoAct = new VideoAction(tempVideo.VideoPlayer);
                bgVideoAct.Beginning += () =>
                {
                    if (Scene == null)
                    {
                        return;
                    }
                    sounds.PlayStreamedSound("free_spins_start_end");

                    AddFakeIconsBackgrnds(iconPlaceholders, fakeIcons, iconTempBackDrawOrder);

                    // At the start of the outro video the reels drop their extra border sprites,
                    // and the fake borders stand in for them while the video plays.
                    foreach (var reelSceneObject in ReelsSceneObjects)
                    {
                        reelSceneObject.SetExtraSprites(null);
                    }
                };
                bgVideoAct.Done += () =>
                {
                    videoPlaceholder.RemoveChild(tempVideo);
                    tempVideo.Dispose();

                    if (Scene == null)
                    {
                        return;
                    }

                    FreeSpinsOutroFininshed();
                    HideBonusBackgrounds();
                    RemoveFakeIconsBackgrnds(iconPlaceholders, fakeIcons);
                    // Cannon shot videos stay alive across free-spins rounds; Dispose releases them.
                };

                // The free-spins scene leaves the root scene right away, but the outro video does
                // not start here. It is stored and started by OnFreeSpinsPopupClosed.
                rootScene.RemoveChild(m_freeSpinsScene);
                m_freeSpinsFinishAction = bgVideoAct;
            }
        }

        public override void ResumeFromMiniGame()
        {
            // Reapplies the border renderers to the reels while free spins run, the same state the
            // end of the intro set up, before the base class resumes.
            if (m_freeSpinsRunning)
                foreach (var reelSceneObject in ReelsSceneObjects)
                {
                    reelSceneObject.SetExtraSprites(m_freeSpinsIconBackgrnds);
                }
            base.ResumeFromMiniGame();            
        }

        /// <summary>
        /// Scans the grid, indexed icons[row][reel], reel by reel and top to bottom. For each cell
        /// holding icon 3 it builds a shot that runs the reel's cannon action in parallel with the
        /// blast video, and the shots then run one after another. When a shot ends, the cell
        /// becomes icon 2. Uses the blast video that SetFreeSpinsMode(true) creates.
        /// </summary>
        public void PlayFreeSpinIconsAnimations(List<List<int>> icons, Action animationsFininshed, SoundManager sounds)
        {
            var sequence = new List<AbstractIntervalAction>(m_bonusCountIcons);
            for (var reelInd = 0; reelInd < ReelsCount; reelInd++)
            {
                for (var iconInd = 0; iconInd < IconsCount; iconInd++)
                {
                    if (icons[iconInd][reelInd] == FREE_SPINS_SPECIAL_WILD_ICON_ID)
                    {
                        // Copied into a local because the for-loop variable is shared across
                        // iterations and would be read later by the lambdas.
                        var iconIndLoc = iconInd;
                        var specialIcon = GetIconPlaceholder(reelInd, iconIndLoc);
                        var placeholderTM = specialIcon.TransformModel;
                        // Centre of the placeholder: position minus origin gives its top-left
                        // corner, and half the size is added to that. With position (100, 50),
                        // origin (0, 0) and size 80x60 the blast is centred at (140, 80).
                        var videoPos = placeholderTM.Position - new Vector2D(placeholderTM.Origin.X, placeholderTM.Origin.Y);
                        videoPos += new Vector2D(specialIcon.Size.Width*0.5f, specialIcon.Size.Height*0.5f);
                        var showDown = new VideoAction(m_freeSpinsBlastVideo.VideoPlayer);
                        showDown.Beginning += () =>
                        {
                            if (Scene == null)
                            {
                                return;
                            }
                            sounds.PlayStreamedSound("free_spins_cannon_fire");
                            m_freeSpinsBlastVideo.TransformModel.Position = videoPos;
                            // World parameters are recomputed right away so the blast draws at the
                            // new cell in this frame.
                            m_freeSpinsBlastVideo.TransformModel.CalculateWorldParams(
                                m_freeSpinsBlastVideo.Parent.TransformModel);

                            m_freeSpinsBlastVideo.Visible = true;
                        };
                        var reel = ReelsSceneObjects[reelInd];
                        showDown.Done += () =>
                        {
                            if (Scene == null)
                            {
                                return;
                            }
                            reel.ReplaceIcon(iconIndLoc, FREE_SPINS_WILD_REPLACEMENT_ICON_ID);
                            m_freeSpinsBlastVideo.Visible = false;
                        };
                        var cannonShotVideos = m_freeSpinsCannonShotVideos[reelInd];
                        var cannonShot = m_freeSpinsCannonShotActions[reelInd];
                        // Tracks the reel's shot video so Pause can reach it. Handlers go on the
                        // per-call wrapper, so the shared shot action does not collect them.
                        var shot = new ParallelInterval(cannonShot, showDown);
                        shot.Beginning += () => m_freeSpinsCurrCannonShotVideo = cannonShotVideos;
                        shot.Done += () => m_freeSpinsCurrCannonShotVideo = null;

                        sequence.Add(shot);
                    }
                }
            }

            // With no special wild on the grid, the callback runs at once and no activator is
            // started.
            if (sequence.Count > 0)
            {
                var seq = new SequenceInterval(sequence);
                seq.Done += () =>
                {
                    animationsFininshed();
                    m_freeSpinsActvtr = null;
                    m_freeSpinsCurrCannonShotVideo = null;
                };

                m_freeSpinsActvtr = new ActionActivator(m_game.FramePulse, seq);
                AddActivator(m_freeSpinsActvtr, true);
            }
            else
            {
                animationsFininshed();
            }
        }

        /// <summary>
        /// Starts the outro stored by SetFreeSpinsMode(false). If none was ever stored, it raises
        /// FreeSpinsOutroFininshed directly.
        /// </summary>
        public void OnFreeSpinsPopupClosed()
        {
            if (Scene == null)
            {
                return;
            }
            if (m_freeSpinsFinishAction != null)
            {
                AddActivator(new ActionActivator(m_game.FramePulse, m_freeSpinsFinishAction), true);
            }
            else
            {
                FreeSpinsOutroFininshed();
            }
        }

        /// <summary>
        /// Pairs placeholder i with border sprite i. The border array needs at least as many
        /// entries as there are placeholders, and both use reel-major order.
        /// </summary>
        private static void AddFakeIconsBackgrnds(List<SceneObject> iconPlaceholders,
            SpriteSceneObject[] fakeBackgrnds, int iconDrawOrder)
        {
            for (var i = 0; i < iconPlaceholders.Count; i++)
            {
                var ib = fakeBackgrnds[i];
                var ipo = iconPlaceholders[i];

                ib.DrawOrder = iconDrawOrder;

                ipo.AddChild(ib);
            }
        }

        private static void RemoveFakeIconsBackgrnds(List<SceneObject> iconPlaceholders,
            SpriteSceneObject[] fakeBackgrnds)
        {
            for (var i = 0; i < iconPlaceholders.Count; i++)
            {
                iconPlaceholders[i].RemoveChild(fakeBackgrnds[i]);
            }
        }


        /// <summary>
        /// Returns every video below the given parent whose VideoName matches exactly (ordinal,
        /// case-sensitive comparison), in FindByType order.
        /// </summary>
        private List<VideoSceneObject> GetVideos(SceneObject parent, string videoName)
        {
            var allViedeos = parent.FindByType<VideoSceneObject>();

            var retVal = new List<VideoSceneObject>();
            foreach (var allViedeo in allViedeos)
            {
                if (allViedeo.VideoName.Equals(videoName))
                {
                    retVal.Add(allViedeo);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Releases everything Unload leaves behind (blast video, cannon shot videos, bonus
        /// highlight sprites, scatter player) together with any frame sheets still loaded, then
        /// disposes the base class.
        /// </summary>
        public override void Dispose()
        {
            if (m_freeSpinsIconBackgrnds != null)
                foreach (var spriteRenderer in m_freeSpinsIconBackgrnds)
                {
                    if (spriteRenderer != null)
                        if (spriteRenderer.SpriteFrameSheet != null)
                        {
                            spriteRenderer.SpriteFrameSheet.Dispose();
                            spriteRenderer.SpriteFrameSheet = null;
                        }
                }
            if (m_freeSpinsIconSprScObjcts != null)
            {
                foreach (var spriteSceneObject in m_freeSpinsIconSprScObjcts)
                {
                    if (spriteSceneObject != null)
                    {
                        if (spriteSceneObject.SpriteRenderer.SpriteFrameSheet != null)
                        {
                            spriteSceneObject.SpriteRenderer.SpriteFrameSheet.Dispose();
                        }
                        spriteSceneObject.Dispose();
                    }
                }
            }
            if (m_additionalIcons != null)
            {
                foreach (var spriteRenderer in m_additionalIcons)
                {
                    if ((spriteRenderer != null) && (spriteRenderer.SpriteFrameSheet != null))
                    {
                        spriteRenderer.SpriteFrameSheet.Dispose();
                        spriteRenderer.SpriteFrameSheet = null;
                    }
                }
            }
            if (m_freeSpinsBlastVideo != null)
            {
                m_freeSpinsBlastVideo.Dispose();
                m_freeSpinsBlastVideo = null;
            }
            if (m_freeSpinsCannonShotVideos != null)
            {
                foreach (var videoSceneObject in m_freeSpinsCannonShotVideos)
                {
                    videoSceneObject.Dispose();
                }
            }
            m_freeSpinsCannonShotVideos = null;
            if (m_bonusBackgrnds != null)
            {
                foreach (var spriteSceneObject in m_bonusBackgrnds)
                {
                    spriteSceneObject.Dispose();
                }
                m_bonusBackgrnds = null;
            }
            if (m_freeSpinsScatterPlayer != null)
            {
                m_freeSpinsScatterPlayer.Dispose();
            }   
            base.Dispose();
        }
    }
}
