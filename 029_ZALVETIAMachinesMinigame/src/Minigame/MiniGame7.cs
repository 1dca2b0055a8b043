/*
 * Runs a five-round poker-styled pick game. Each round the player picks one of the active seat
 * buttons, and the server response gives a value per seat. The code ranks those values into
 * places, then deals one of seven scripted sets of hands so that better places get stronger hands,
 * animates the showdown, and finally shows places, plates and wins. Scene objects are looked up
 * once in BuildMainScene, and a pick flows through OnItemSelected, ShowPlayers and
 * ShowOtherPlayers, then the response path OnSelectionResponse, ShowResults,
 * ShowdownCommunityCards and ShowPlacesAndWins, ending in GotoNextRound or Finish. Shared state is
 * _currRound, m_btnsOfRound (which of the six seat buttons are active each round) and the
 * button/selection index mapping, and each animated step starts the next from action Done handlers
 * or delayed actions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ZALVETIA.Machines.Shared;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Renderers;
using Evtero.Resource.Scene.V1;
using Evtero.Scene.V1;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Scene.V1.Widgets;
using Evtero.Scene.V2;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Minigame.MiniGame
{
    //**********************************************************************
    //* SOCSLOT2-1335 Reel Action 7 Minigame
    //**********************************************************************
    public class MiniGame7 : MiniGamePlugin
    {
        /// <summary>
        /// Supplies the user's first name, which PressedButton writes under the seat the user
        /// picked.
        /// </summary>
        private readonly GameSession _gameSession;
        /// <summary>
        /// Produces the user's avatar asynchronously for LoadSocialAvatar; Destroy disposes it
        /// before the base teardown.
        /// </summary>
        private readonly IUserAvatarLoader _userAvatarLoader;
        /// <summary>
        /// ROUNDS_COUNT sizes m_btnsOfRound; PLAYERS_COUNT is both the number of seat buttons and
        /// the length of every scripted Hand array, one hand per place.
        /// </summary>
        private const int ROUNDS_COUNT = 5;
        private const int PLAYERS_COUNT = 6;
        /// <summary>
        /// Calls GotoNextRound when released; stays hidden until ShowPlacesAndWins fades it in for
        /// a bonus that is not closed, and RefreshControls hides it again.
        /// </summary>
        private Button m_btnNextRound;
        private SceneObject m_mainSceneContainer;
        private SceneObject m_textstaticNextRound;
        /// <summary>
        /// Shows the current round number; UpdateTotalWinText rewrites it every time the total is
        /// refreshed.
        /// </summary>
        private BitmapTextSceneObject m_textRound;
        /// <summary>
        /// Holds the running info text used from round 2 on; hidden at build time and faded out
        /// again in ShowPlacesAndWins.
        /// </summary>
        private SceneObject m_infoPanelContainer;
        private SceneObject m_scobjChooseHand;
        private SceneObject m_textstaticChooseHand;
        /// <summary>
        /// The one avatar sprite for the user; PressedButton moves it under the picked seat, and
        /// its frame sheet swaps between the no-avatar placeholder and the loaded avatar.
        /// </summary>
        private SpriteSceneObject m_userpicSprite;
        /// <summary>
        /// Plate for last place; a single instance is enough because exactly one seat gets the last
        /// place each round.
        /// </summary>
        private SpriteSceneObject m_placePlateLost;
        /// <summary>
        /// Overlay added to the last-placed seat's button; PlayerComponents.Hide removes it from
        /// that button when the seat is reset.
        /// </summary>
        private SpriteSceneObject m_spriteHighlightedLostBtn;
        /// <summary>
        /// Intro video built in Create on a fresh start; Start plays it once and clears this
        /// reference.
        /// </summary>
        private VideoSceneObject m_startVideo;
        /// <summary>
        /// The animations from here to m_animInfoTextRunning are loaded once in BuildMainScene and
        /// reused to build new actions for every round.
        /// </summary>
        private Animation m_animCardAppear;
        private Animation m_animCardBackRotate;
        private Animation m_animCardFaceRotate;
        private Animation m_animCardSlide;
        private Animation m_animCardHighlight;
        private Animation m_animAppear;
        private Animation m_animDisappear;
        private Animation m_animInfoPanelApperar;
        private Animation m_animInfoTextRunning;
        /// <summary>
        /// Activator of the seat-button pulse; it is ended and nulled when any seat is pressed, so
        /// a null value means no pulse is running.
        /// </summary>
        private ActionActivator m_btnsHighlightActvtr;
        /// <summary>
        /// Looping running-text activator, kept so ShowPlacesAndWins can stop it when the info
        /// panel fades out.
        /// </summary>
        private ActionActivator m_InfoTextRunningActvtr;
        /// <summary>
        /// Fireworks activator started on a won fifth round and stopped by BuildFinishScene for the
        /// winning finish scene.
        /// </summary>
        private ActionActivator m_5thRoundActvtr;
        /// <summary>
        /// Latest server response; OnItemSelected clears it, OnSelectionResponse sets it, and
        /// ShowResults rewrites its icons list in place.
        /// </summary>
        private BonusLevelResponse m_lastResponse;
        /// <summary>
        /// Seven scripted deals; within each, handsByPlace[p] is the hand shown for the seat that
        /// took place p, so index 0 is the strongest.
        /// </summary>
        private HandsCombination[] m_handsCombinations;
        /// <summary>
        /// Running messages for rounds 2 to 5, stored at index round - 2.
        /// </summary>
        private readonly SceneObject[] m_infoPanelMessages = new SceneObject[4];
        /// <summary>
        /// The five table card slots and their glow overlays; index 0..4 follows the order of
        /// communityCards and the communityCardsInvolved indices.
        /// </summary>
        private readonly SceneObject[] m_tableCardsPlaceholders = new SceneObject[5];
        private readonly SceneObject[] m_highlightedTableCards = new SceneObject[5];
        /// <summary>
        /// Indexed by seat button index 0..5, not by selection index; use
        /// GetButtonIndexForSelection to reach a seat from a selection.
        /// </summary>
        private readonly PlayerComponents[] m_playersComponents = new PlayerComponents[PLAYERS_COUNT];
        /// <summary>
        /// Icons and names are indexed by opponent id 0..4, the values held in m_fakePlayersIds.
        /// </summary>
        private readonly SpriteSceneObject[] m_playerIcons = new SpriteSceneObject[5];
        private readonly string[] m_playerNames = new string[5];
        /// <summary>
        /// Plates for places 0..4; ShowPlacesAndWins picks the plate by place index for every seat
        /// except the last one.
        /// </summary>
        private readonly SpriteSceneObject[] m_placesPlates = new SpriteSceneObject[5];
        /// <summary>
        /// A [suit][rank] grid whose indices match Card.suit (0..3) and Card.card (0..12).
        /// </summary>
        private readonly SpriteSceneObject[][] m_cardSprites = new SpriteSceneObject[4][];
        private readonly ActionBuilder m_actionBuilder = new ActionBuilder();
        /// <summary>
        /// Selection index in the compact numbering of the current round (0 up to active seats -
        /// 1), or -1 before any pick; not a button index.
        /// </summary>
        private int m_lastSelection = -1;
        /// <summary>
        /// For each round, the seat button indices that are active; each round has one fewer seat,
        /// from six down to two.
        /// </summary>
        private readonly int[][] m_btnsOfRound = new int[ROUNDS_COUNT][];
        /// <summary>
        /// Opponent ids still in play; ShowPlacesAndWins removes the id of the opponent who comes
        /// last, so the pool shrinks by one per round.
        /// </summary>
        private readonly List<int> m_fakePlayersIds = new List<int>(new[] { 0, 1, 2, 3, 4 });

        public MiniGame7(IGameService gameService, GameSession gameSession, MinigameStartParams startParams, IUserAvatarLoader userAvatarLoader, IDispatcher dispatcher, SlotsGame game, Evtero.Content.IContentManager commonContentManager)
            : base(1, 7, gameService, startParams, dispatcher, game, commonContentManager)
        {
            // Keeps the session and avatar loader; every other argument goes to the base plugin.
            _gameSession = gameSession;
            _userAvatarLoader = userAvatarLoader;
        }

        /// <summary>
        /// Every round shares one asset folder under _bonusPath, so this path does not change with
        /// the round number.
        /// </summary>
        protected override string GetRoundPath()
        {
            return _bonusPath + "/round/";
        }

        /// <summary>
        /// Finish assets sit in a win/ or lose/ subfolder of the round folder, chosen only by
        /// isWinning.
        /// </summary>
        protected override string GetFinishPath(int forRound, bool isWinning)
        {
            return GetRoundPath() + (isWinning ? "win/" : "lose/");
        }

        /// <summary>
        /// Always six, even in later rounds; RefreshControls hides the buttons that are not listed
        /// for the current round.
        /// </summary>
        protected override int GetSelectionsAvailable(int forRound)
        {
            return PLAYERS_COUNT;
        }

        protected override string GetSelectionsPattern(int forRound)
        {
            return "player{0}.button";
        }

        /// <summary>
        /// The total win label is found by id in whichever scene the base passes in.
        /// </summary>
        protected override BitmapTextSceneObject GetTotalWinText(SceneObject scene)
        {
            return scene.FindById<BitmapTextSceneObject>("total.text");
        }

        /// <summary>
        /// Restores the round and the total from a resumed message; a level of 0 counts as round 1,
        /// so _currRound is at least 1 here, e.g. level 3 resumes at round 3.
        /// </summary>
        protected override void HandleRestore(BonusLevelResponse bonusStartGameMessage)
        {
            if (bonusStartGameMessage.bonusLevel == 0)
            {
                _currRound = 1;
            }
            else
            {
                _currRound = (int)bonusStartGameMessage.bonusLevel;
            }

            _totalWin2 = bonusStartGameMessage.amount;
        }

        /// <summary>
        /// The order of steps matters: round button sets come first, because RefreshControls reads
        /// them, and the scripted deals come before the replay at the end, because ShowResults
        /// draws from m_handsCombinations.
        /// </summary>
        public override void Create()
        {
            base.Create();

            //*
            //* Build rounds plays
            m_btnsOfRound[0] = new[] { 0, 1, 2, 3, 4, 5 };
            // Seats drop out in a fixed order; e.g. in round 3 buttons 0, 2, 3 and 5 stay, and
            // they map to selections 0, 1, 2 and 3.
            m_btnsOfRound[1] = new[] { 0, 1, 2, 3, 5 };
            m_btnsOfRound[2] = new[] { 0, 2, 3, 5 };
            m_btnsOfRound[3] = new[] { 1, 3, 5 };
            m_btnsOfRound[4] = new[] { 1, 4 };

            //*
            //* Restore and, if needed, fastforward to current state
            if (_currRound > 1)
            {
                // Resuming past round 1 skips the intro and resets the seats for the current
                // round; this needs the player components from BuildMainScene.
                RefreshControls();
                // Drops one opponent id per finished round so the pool matches the opponents still
                // needed, e.g. round 3 removes two ids, leaving three for the three opponents at
                // four seats.
                m_fakePlayersIds.RemoveRange(0, _currRound - 1);
            }
            else
                if (_bonusStartGameMessage == null
                     || (_bonusStartGameMessage != null && _bonusStartGameMessage.bonusLevel == 0))
                {
                    //*
                    //* SOCSLOT2-6345 BR Minigames_011_Reel Action_The Reel Action Minigame First Round Intro Animation lacks both music and sound effects
                    var startVideo = CreateFullScreenVideo(GetRoundPath() + "movie1.bik", _game, _roundContentManager);
                    // Fresh start only (no message, or level 0): the intro video gets its own
                    // looped clip sound, and both Stopped and Done switch to round music, so the
                    // music starts whether the video ends on its own or is stopped early.
                    AddStartVideoHandlers(startVideo);
                    startVideo.VideoPlayer.Started += () => _soundManager.Play("video_clip" + 1, looped: true);
                    startVideo.VideoPlayer.Stopped += () =>
                    {
                        _soundManager.Stop("video_clip" + 1);
                        _soundManager.Play("bg_music" + _currRound, looped: true);
                    };
                    startVideo.VideoPlayer.Done += () =>
                    {
                        _soundManager.Stop("video_clip" + 1);
                        _soundManager.Play("bg_music" + _currRound, looped: true);
                    };

                    // The video is only added to the root scene here; Start starts it.
                    AddFullScreenVideo(startVideo, _rootScene);
                    m_startVideo = startVideo;
                }

            //*
            //* Round 1 hands combinations
            m_handsCombinations = new HandsCombination[7];
            // Every hands array is ordered by place. The Hand arguments are two hole cards, the
            // community card indices used, the hole card indices used, and the hand name; new
            // int[1] holds a single 0, meaning only the first hole card is highlighted, and new
            // int[0] means none.
            var hands = new Hand[PLAYERS_COUNT];

            // Example: K of diamonds and K of clubs with community cards 0, 3 and 4 (K of hearts,
            // 8 of hearts, 8 of clubs) give K K K 8 8, shown as "Full house" and "K's over 8's".
            hands[0] = new Hand(new Card("d", "K"), new Card("c", "K"), new[] { 0, 3, 4 }, new[] { 0, 1 }, HAND_NAME.FULL_HOUSE);
            hands[1] = new Hand(new Card("h", "A"), new Card("h", "Q"), new[] { 0, 1, 3 }, new[] { 0, 1 }, HAND_NAME.FLUSH);
            hands[2] = new Hand(new Card("h", "J"), new Card("d", 7), new[] { 1, 2, 3 }, new[] { 0, 1 }, HAND_NAME.STRAIGHT);
            hands[3] = new Hand(new Card("c", 10), new Card("h", 9), new[] { 0, 1, 2 }, new[] { 0, 1 }, HAND_NAME.TWO_PAIR);
            hands[4] = new Hand(new Card("c", 4), new Card("d", 4), new[] { 0, 3, 4 }, new[] { 0, 1 }, HAND_NAME.TWO_PAIR);
            hands[5] = new Hand(new Card("d", "A"), new Card("d", 2), new[] { 3, 4 }, new int[0], HAND_NAME.ONE_PAIR);
            // The five community cards are in table slot order, so communityCards[i] goes to
            // m_tableCardsPlaceholders[i].
            m_handsCombinations[0] = new HandsCombination(hands, new[] { new Card("h", "K"), new Card("h", 10), new Card("c", 9), new Card("h", 8), new Card("c", 8) });

            // Each deal gets a fresh array, because HandsCombination keeps the array reference it
            // is given.
            hands = new Hand[PLAYERS_COUNT];

            hands[0] = new Hand(new Card("s", 10), new Card("s", 9), new[] { 0, 2, 3 }, new[] { 0, 1 }, HAND_NAME.STRAIGHT_FLUSH);
            hands[1] = new Hand(new Card("c", "K"), new Card("d", "K"), new[] { 0, 1, 4 }, new[] { 0, 1 }, HAND_NAME.FULL_HOUSE);
            hands[2] = new Hand(new Card("s", "A"), new Card("s", "K"), new[] { 0, 2, 3 }, new[] { 0, 1 }, HAND_NAME.FLUSH);
            hands[3] = new Hand(new Card("c", "J"), new Card("c", 10), new[] { 0, 1 }, new[] { 0, 1 }, HAND_NAME.TRIPS);
            hands[4] = new Hand(new Card("c", 4), new Card("d", 4), new[] { 0, 1, 4 }, new[] { 0, 1 }, HAND_NAME.TWO_PAIR);
            hands[5] = new Hand(new Card("d", "A"), new Card("d", "Q"), new[] { 0, 1 }, new int[0], HAND_NAME.ONE_PAIR);
            m_handsCombinations[1] = new HandsCombination(hands, new[] { new Card("s", "J"), new Card("d", "J"), new Card("s", 8), new Card("s", 7), new Card("h", "K") });

            hands = new Hand[PLAYERS_COUNT];
            hands[0] = new Hand(new Card("h", 2), new Card("h", 5), new[] { 0, 3, 4 }, new[] { 0, 1 }, HAND_NAME.FULL_HOUSE);
            hands[1] = new Hand(new Card("c", 2), new Card("h", "Q"), new[] { 0, 1, 2, 3 }, new int[1], HAND_NAME.TRIPS);
            hands[2] = new Hand(new Card("s", "K"), new Card("s", "A"), new[] { 1, 3 }, new[] { 0, 1 }, HAND_NAME.TWO_PAIR);
            hands[3] = new Hand(new Card("d", "K"), new Card("d", "Q"), new[] { 0, 2, 3 }, new int[1], HAND_NAME.TWO_PAIR);
            hands[4] = new Hand(new Card("h", "A"), new Card("h", 3), new[] { 1 }, new int[1], HAND_NAME.ONE_PAIR);
            hands[5] = new Hand(new Card("s", 8), new Card("d", 7), new[] { 0, 3 }, new int[0], HAND_NAME.ONE_PAIR);
            m_handsCombinations[2] = new HandsCombination(hands, new[] { new Card("d", 2), new Card("c", "A"), new Card("c", "K"), new Card("s", 2), new Card("s", 5) });

            hands = new Hand[PLAYERS_COUNT];
            hands[0] = new Hand(new Card("s", 7), new Card("d", 7), new[] { 1, 4 }, new[] { 0, 1 }, HAND_NAME.QUADS);
            hands[1] = new Hand(new Card("d", "A"), new Card("s", "A"), new[] { 1, 2, 4 }, new[] { 0, 1 }, HAND_NAME.FULL_HOUSE);
            hands[2] = new Hand(new Card("c", 10), new Card("c", 9), new[] { 0, 2, 4 }, new[] { 0, 1 }, HAND_NAME.FLUSH);
            hands[3] = new Hand(new Card("s", 9), new Card("s", 8), new[] { 0, 1, 3 }, new[] { 0, 1 }, HAND_NAME.STRAIGHT);
            hands[4] = new Hand(new Card("c", 5), new Card("d", 4), new[] { 1, 3, 4 }, new int[1], HAND_NAME.TWO_PAIR);
            hands[5] = new Hand(new Card("h", "K"), new Card("h", "J"), new[] { 1, 4 }, new int[0], HAND_NAME.ONE_PAIR);
            m_handsCombinations[3] = new HandsCombination(hands, new[] { new Card("c", 6), new Card("h", 7), new Card("c", "A"), new Card("d", 5), new Card("c", 7) });

            hands = new Hand[PLAYERS_COUNT];
            hands[0] = new Hand(new Card("s", 10), new Card("s", 4), new[] { 0, 1, 4 }, new[] { 0, 1 }, HAND_NAME.FLUSH);
            hands[1] = new Hand(new Card("d", 2), new Card("c", 2), new[] { 4 }, new[] { 0, 1 }, HAND_NAME.TRIPS);
            hands[2] = new Hand(new Card("d", 8), new Card("d", 7), new[] { 0, 1 }, new[] { 0, 1 }, HAND_NAME.TWO_PAIR);
            hands[3] = new Hand(new Card("c", 7), new Card("c", 5), new[] { 1, 2 }, new[] { 0, 1 }, HAND_NAME.TWO_PAIR);
            hands[4] = new Hand(new Card("h", 7), new Card("h", 2), new[] { 1, 4 }, new[] { 0, 1 }, HAND_NAME.TWO_PAIR);
            hands[5] = new Hand(new Card("s", "A"), new Card("h", "K"), new[] { 3 }, new[] { 1 }, HAND_NAME.ONE_PAIR);
            m_handsCombinations[4] = new HandsCombination(hands, new[] { new Card("s", 8), new Card("s", 7), new Card("d", 5), new Card("c", "K"), new Card("s", 2) });

            hands = new Hand[PLAYERS_COUNT];
            hands[0] = new Hand(new Card("d", 8), new Card("d", 7), new[] { 0, 1, 4 }, new[] { 0, 1 }, HAND_NAME.FULL_HOUSE);
            hands[1] = new Hand(new Card("h", 6), new Card("c", 7), new[] { 1, 2, 3 }, new[] { 0, 1 }, HAND_NAME.FULL_HOUSE);
            hands[2] = new Hand(new Card("s", 9), new Card("s", 10), new[] { 1, 2, 3 }, new[] { 0, 1 }, HAND_NAME.STRAIGHT);
            hands[3] = new Hand(new Card("d", 4), new Card("d", 5), new[] { 1, 2, 3 }, new[] { 0, 1 }, HAND_NAME.STRAIGHT);
            hands[4] = new Hand(new Card("s", "A"), new Card("s", "K"), new[] { 0, 2, 3, 4 }, new[] { 0, 1 }, HAND_NAME.TWO_PAIR);
            hands[5] = new Hand(new Card("c", 2), new Card("h", 4), new[] { 0, 2, 3, 4 }, new int[0], HAND_NAME.TWO_PAIR);
            m_handsCombinations[5] = new HandsCombination(hands, new[] { new Card("s", 8), new Card("s", 7), new Card("d", 6), new Card("c", 6), new Card("h", 8) });

            hands = new Hand[PLAYERS_COUNT];
            hands[0] = new Hand(new Card("s", "A"), new Card("h", "K"), new[] { 0, 2, 3 }, new[] { 0, 1 }, HAND_NAME.FULL_HOUSE);
            hands[1] = new Hand(new Card("c", 10), new Card("s", 10), new[] { 1, 2, 3 }, new[] { 0, 1 }, HAND_NAME.FULL_HOUSE);
            hands[2] = new Hand(new Card("d", 5), new Card("d", 6), new[] { 0, 1, 4 }, new[] { 0, 1 }, HAND_NAME.FLUSH);
            hands[3] = new Hand(new Card("s", "K"), new Card("s", 9), new[] { 1, 4 }, new[] { 0, 1 }, HAND_NAME.TWO_PAIR);
            hands[4] = new Hand(new Card("s", 6), new Card("s", 4), new[] { 2, 3 }, new int[0], HAND_NAME.ONE_PAIR);
            hands[5] = new Hand(new Card("h", 2), new Card("h", 4), new[] { 2, 3 }, new int[0], HAND_NAME.ONE_PAIR);
            m_handsCombinations[6] = new HandsCombination(hands, new[] { new Card("d", "K"), new Card("d", 10), new Card("c", "A"), new Card("h", "A"), new Card("d", 9) });

      // A resumed message with a nonzero levelAmount carries a pick that was already answered, so
      // it is replayed: the seat is marked, opponents appear and the results play without a new
      // request.
      if (_bonusStartGameMessage != null && _bonusStartGameMessage.levelAmount != 0)
      {
        // The stored userSelection is a selection index, so it is mapped to a button index for
        // PressedButton.
        PressedButton(GetButtonIndexForSelection(_bonusStartGameMessage.userSelection));
        ShowPlayers();
        OnSelectionResponse(_bonusStartGameMessage, _bonusStartGameMessage.userSelection);
      }
        }

        /// <summary>
        /// Frees the avatar frame sheet and the avatar loader before base teardown, and nulls the
        /// sheet so nothing draws with a disposed sheet.
        /// </summary>
        public override void Destroy()
        {
            if (m_userpicSprite.SpriteRenderer.SpriteFrameSheet != null)
            {
                m_userpicSprite.SpriteRenderer.SpriteFrameSheet.Dispose();
                m_userpicSprite.SpriteRenderer.SpriteFrameSheet = null;
            }

            _userAvatarLoader.Dispose();

            base.Destroy();
        }

        #region base.BuildStartScene() override

        /// <summary>
        /// A start scene is built only for a fresh start or a level 0 message; resuming a later
        /// level gets none.
        /// </summary>
        protected override SceneObject BuildStartScene()
        {
            if (_bonusStartGameMessage == null
                || (_bonusStartGameMessage != null && _bonusStartGameMessage.bonusLevel == 0))
            {
                return base.BuildStartScene();
            }
            else
                return null;
        }

        #endregion

        #region base.ShowStartUpScreen() override

        /// <summary>
        /// Equivalent to !IsRestored || _currRound &lt;= 1: the start-up screen is skipped only
        /// when resuming past round 1.
        /// </summary>
        protected override bool ShowStartUpScreen()
        {
            return !_startParams.IsRestored || (_startParams.IsRestored && !(_currRound > 1));
        }

        #endregion

        #region base.OnStartBtnPressed() override
        /// <summary>
        /// After the base start handling, the active seat buttons start pulsing until one is
        /// pressed.
        /// </summary>
        protected override void OnStartBtnPressed()
        {
            base.OnStartBtnPressed();

            HighlightButtons();
        }
        #endregion
        /// <summary>
        /// Begins the game once the scenes exist, starting the intro video and the music the
        /// resumed round needs.
        /// </summary>
        public override void Start()
        {
            //*
            //* It's time to start
            if (m_startVideo != null)
            {
                // Cleared right after starting so the video cannot be started twice.
                m_startVideo.VideoPlayer.Start(0);
                m_startVideo = null;
            }

            if (_startParams.IsRestored && _currRound != 1)
            {
                // Round 2 reuses round 1 music, because GotoNextRound does not change the music
                // when entering round 2; so a restore into round 2 plays bg_music1, and rounds 3
                // and up play their own track.
                _soundManager.Play("bg_music" + ((_currRound == 2) ? 1 : _currRound), looped: true);
            }
            else
                if (_currRound == 1
                     && (_bonusStartGameMessage != null && _bonusStartGameMessage.bonusLevel != 0))
                {
                    // A round 1 resume with a nonzero level had no intro video, so nothing else
                    // starts the music.
                    _soundManager.Play("bg_music" + 1, looped: true);
                }
        }

        /// <summary>
        /// Maps a compact selection index to its seat button for the current round: round 2 sends
        /// selection 4 to button 5, round 3 uses 0/2/3/5, round 4 gives 1/3/5 via 2s+1, and round 5
        /// gives 1/4 via 3s+1. Unlisted cases return -1.
        /// </summary>
        private int GetButtonIndexForSelection(int selection)
        {
            switch (_currRound)
            {
                case 1:
                    return selection;
                case 2:
                    if (selection >= 4)
                    {
                        return 5;
                    }
                    return selection;
                case 3:
                    switch (selection)
                    {
                        case 0:
                            return 0;
                        case 1:
                            return 2;
                        case 2:
                            return 3;
                        case 3:
                            return 5;
                    }
                    break;
                case 4:
                    return selection * 2 + 1;
                case 5:
                    return selection * 3 + 1;
            }

            return -1;
        }

        /// <summary>
        /// Inverse of GetButtonIndexForSelection for the active buttons, e.g. round 4 button 5
        /// gives 5/2 = 2, and round 5 button 4 gives 4/4 = 1; an unlisted round-3 button returns
        /// -1.
        /// </summary>
        private int GetSelectionForButton(int btnIndex)
        {
            switch (_currRound)
            {
                case 1:
                    return btnIndex;
                case 2:
                    if (btnIndex >= 4)
                    {
                        return 4;
                    }
                    return btnIndex;
                case 3:
                    switch (btnIndex)
                    {
                        case 0:
                            return 0;
                        case 2:
                            return 1;
                        case 3:
                            return 2;
                        case 5:
                            return 3;
                    }
                    break;
                case 4:
                    return btnIndex / 2;
                case 5:
                    return btnIndex / 4;
            }

            return -1;
        }

        /// <summary>
        /// Looks up every scene object the rounds need, builds one PlayerComponents per seat, and
        /// loads the animations and sprites; all later methods rely on these fields being set here.
        /// </summary>
        protected override SceneObject BuildMainScene()
        {
            //*
            //* Build scene from XML description
            SceneObject scene = base.BuildMainScene();

            var game = _game;
            var contentManager = _roundContentManager;
            var roundPath = GetRoundPath();
            m_textRound = scene.FindById<BitmapTextSceneObject>("round.text");
            m_btnNextRound = scene.FindById<Button>("next.button");
            // Releasing the next-round button advances the round; it starts hidden and appears
            // only after results that do not close the bonus.
            m_btnNextRound.Up += (b, t1, t2) => GotoNextRound();
            MiniGamePlugin.SetVisibility(m_btnNextRound, false);
            m_textstaticNextRound = scene.FindById<SceneObject>("next.textsprite");
            MiniGamePlugin.SetVisibility(m_textstaticNextRound, false);
            m_infoPanelContainer = scene.FindById<SceneObject>("running.placeholder");
            MiniGamePlugin.SetVisibility(m_infoPanelContainer, false);

            // Ids count from 2 to match the round, so the message for round r is stored at index r
            // - 2.
            for (var round = 2; round <= 5; round++)
            {
                var message = scene.FindById<SceneObject>(String.Format("{0}roundline.textsprite", round));
                MiniGamePlugin.SetVisibility(message, false);
                m_infoPanelMessages[round - 2] = message;
            }

            // Both choose prompts start hidden; RefreshControls shows them when a round is set up.
            ChoosePlace(scene);

            // The reward sprite is hidden here and shown only when RefreshControls sets up round
            // 5.
            MiniGamePlugin.SetVisibility(scene.FindById<SceneObject>("money.sprite"), false);

            //*
            //* Load animations
            m_animCardAppear = contentManager.Load<Animation[]>(roundPath + "card_appear.tween")[0];
            m_animCardBackRotate = contentManager.Load<Animation[]>(roundPath + "card_back_rotate.tween")[0];
            m_animCardFaceRotate = contentManager.Load<Animation[]>(roundPath + "card_rotate.tween")[0];
            m_animCardSlide = contentManager.Load<Animation[]>(roundPath + "card_slide.tween")[0];
            m_animCardHighlight = contentManager.Load<Animation[]>(roundPath + "card_highlight.tween")[0];
            m_animAppear = contentManager.Load<Animation[]>(roundPath + "appear.tween")[0];
            m_animDisappear = contentManager.Load<Animation[]>(roundPath + "disappear.tween")[0];
            m_animInfoPanelApperar = contentManager.Load<Animation[]>(roundPath + "infopanel_appear.tween")[0];
            m_animInfoTextRunning = contentManager.Load<Animation[]>(roundPath + "infotext_running.tween")[0];
            var animHighlightButtons = contentManager.Load<Animation[]>(roundPath + "highlight_selections.tween")[0];

            // Kept so ShowPlacesAndWins can find the fireworks placeholders inside it.
            m_mainSceneContainer = scene.FindById<SceneObject>("container");
            for (var i = 0; i < m_playersComponents.Length; i++)
            {
                var playerCompnts = new PlayerComponents();
                m_playersComponents[i] = playerCompnts;
                var btnIndex = i + 1;
                // The seat's selection control must be a Button; the cast throws otherwise.
                playerCompnts.button = (Button)_selectionControls[i];
                // Seat hole-card ids start after the five table cards: seat 0 uses glow6/cart6 and
                // glow7/cart7, and seat 5 uses 16 and 17.
                var firstCardIndex = i * 2 + 6;
                for (var distrIndex = 0; distrIndex < playerCompnts.highlightedCards.Length; distrIndex++)
                {
                    var glow = scene.FindById<SceneObject>(string.Format("glow{0}.sprite", firstCardIndex + distrIndex));
                    playerCompnts.highlightedCards[distrIndex] = glow;
                    MiniGamePlugin.SetVisibility(glow, false);
                    var cardPlaceholder = scene.FindById<SceneObject>(string.Format("cart{0}.placeholder", firstCardIndex + distrIndex));
                    playerCompnts.cardsPlaceholders[distrIndex] = cardPlaceholder;
                    // Each seat owns its two card backs, added once and kept; Hide removes face
                    // cards from these placeholders but leaves the backs.
                    var cardBackSprite = CreateSprite(game, contentManager, roundPath + "_i_shirt.spr");
                    playerCompnts.cardBacks[distrIndex] = cardBackSprite;
                    cardPlaceholder.AddChild(cardBackSprite);
                    RefreshSprite(cardBackSprite);
                }

                // Text ids count seats from 1, so seat 0 reads win1.text and so on.
                playerCompnts.textWin = scene.FindById<BitmapTextSceneObject>(String.Format("win{0}.text", btnIndex));
                MiniGamePlugin.SetVisibility(playerCompnts.textWin, false);
                playerCompnts.textstaticWin = scene.FindById<SceneObject>(String.Format("win{0}.textsprite", btnIndex));
                MiniGamePlugin.SetVisibility(playerCompnts.textstaticWin, false);
                playerCompnts.textstaticYouWin = scene.FindById<SceneObject>(String.Format("youwin{0}.textsprite", btnIndex));
                // Some seats have no "you win" text, so it is null-checked here, in Hide, and in
                // ShowPlacesAndWins.
                if (playerCompnts.textstaticYouWin != null)
                {
                    MiniGamePlugin.SetVisibility(playerCompnts.textstaticYouWin, false);
                }

                playerCompnts.textstaticLose = scene.FindById<SceneObject>(String.Format("lose{0}.textsprite", btnIndex));
                MiniGamePlugin.SetVisibility(playerCompnts.textstaticLose, false);
                playerCompnts.textstaticNoWin = scene.FindById<SceneObject>(String.Format("nowin{0}.textsprite", btnIndex));
                MiniGamePlugin.SetVisibility(playerCompnts.textstaticNoWin, false);
                playerCompnts.place = scene.FindById<SceneObject>(string.Format("place{0}.placeholder", btnIndex));
                playerCompnts.userpic = scene.FindById<SceneObject>(string.Format("user{0}.placeholder", btnIndex));

                var username = scene.FindById<BitmapTextSceneObject>(String.Format("name{0}.text", btnIndex));
                username.TextLineRenderer.Clip = true;
                // The name fills the button width beside the picture: with a button 200 wide and a
                // picture 60 wide, the width is 200*0.9 - 60 = 120 and x is 63 plus the picture's
                // x, right-aligned and clipped.
                var w = (int)(_selectionControls[btnIndex - 1].Size.Width * 0.9 - playerCompnts.userpic.Size.Width);
                var h = playerCompnts.userpic.Size.Height;
                var x = (float)(playerCompnts.userpic.Size.Width * 1.05 + playerCompnts.userpic.TransformModel.Position.X);
                var y = playerCompnts.userpic.TransformModel.Position.Y;
                username.Size = new Size(w, h);
                username.TransformModel.Position = new Vector2D(x, y);
                username.TextLineRenderer.HorizontalAlignment = HAlignment.Right;
                playerCompnts.username = username;

                playerCompnts.textstaticSitHere = scene.FindById<SceneObject>(String.Format("sithere{0}.textsprite", btnIndex));
                playerCompnts.textHandName = scene.FindById<BitmapTextSceneObject>(String.Format("comb{0}.text", btnIndex));
                playerCompnts.textHandDescr = scene.FindById<BitmapTextSceneObject>(String.Format("suit{0}.text", btnIndex));

                // Win highlight sprite, added under the seat button and kept hidden until the seat
                // gets a winning place.
                playerCompnts.spriteHighlightedBtn = CreateSprite(game, contentManager, roundPath + "_i_win.spr");
                RefreshSprite(playerCompnts.spriteHighlightedBtn);
                playerCompnts.button.AddChild(playerCompnts.spriteHighlightedBtn);
                MiniGamePlugin.SetVisibility(playerCompnts.spriteHighlightedBtn, false);

                // The highlight pulses layout component 3 (named as the pressed state). Beginning
                // shows it, and Done restores its color and hides it again unless the button is
                // actually held down.
                var statePressed = ((StackedButton)playerCompnts.button).Layout.GetComponent(3);
                var colorOld = statePressed.TransformModel.Color.Argb;
                var highlightAction = m_actionBuilder.BuildAction(statePressed, animHighlightButtons);
                playerCompnts.highlightAction = highlightAction;
                highlightAction.Beginning += () => MiniGamePlugin.SetVisibility(statePressed, true);
                highlightAction.Done += () =>
                {
                    statePressed.TransformModel.Color = new Color(colorOld);
                    if (statePressed.Visible && !playerCompnts.button.Down)
                    {
                        statePressed.Visible = false;
                    }
                };

                // Pressing any seat ends the pulse on all seats, since they share one activator.
                playerCompnts.button.StateChanged += (button, down) =>
                {
                    if (down && m_btnsHighlightActvtr != null)
                    {
                        m_btnsHighlightActvtr.End();
                        m_btnsHighlightActvtr = null;
                    }
                };
            }

            // Table glows and slots use ids 1 to 5, below the seat ids that start at 6.
            for (var i = m_highlightedTableCards.Length - 1; i >= 0; i--)
            {
                var card = scene.FindById<SceneObject>(String.Format("glow{0}.sprite", i + 1));
                m_highlightedTableCards[i] = card;
                MiniGamePlugin.SetVisibility(card, false);
                m_tableCardsPlaceholders[i] = scene.FindById<SceneObject>(String.Format("cart{0}.placeholder", i + 1));
            }

            //*
            //* Load player icons
            for (var i = 0; i < m_playerIcons.Length; i++)
            {
                // One icon per opponent id; the same icon is reused every round by whichever seat
                // draws that id.
                m_playerIcons[i] = CreateSprite(game, contentManager, roundPath + String.Format("_i_user{0}.spr", i + 1));
            }

            // Starts without a frame sheet, so LoadUserpic puts in the placeholder and requests
            // the avatar.
            m_userpicSprite = new SpriteSceneObject(game, contentManager);
            LoadUserpic();
            // Opponent names by id; the index must match m_playerIcons.
            m_playerNames[0] = "IBluffU2";
            m_playerNames[1] = "NeverFold";
            m_playerNames[2] = "IwantsAA";
            m_playerNames[3] = "BigDreams";
            m_playerNames[4] = "Raise_Me";

            //*
            //* Load places plates
            for (var i = 0; i < m_placesPlates.Length; i++)
            {
                m_placesPlates[i] = CreateSprite(game, contentManager, roundPath + String.Format("_i_place{0}.spr", i + 1));
            }

            // Shared plate for last place, placed on whichever seat comes last.
            m_placePlateLost = CreateSprite(game, contentManager, roundPath + "_i_last.spr");

            m_spriteHighlightedLostBtn = CreateSprite(game, contentManager, roundPath + "_i_lose.spr");

            //*
            //* Load community cards
            m_cardSprites[0] = BuildSpriteSuit(roundPath + "_i_t{0}.spr", game, contentManager);
            m_cardSprites[1] = BuildSpriteSuit(roundPath + "_i_p{0}.spr", game, contentManager);
            m_cardSprites[2] = BuildSpriteSuit(roundPath + "_i_b{0}.spr", game, contentManager);
            m_cardSprites[3] = BuildSpriteSuit(roundPath + "_i_ch{0}.spr", game, contentManager);

            return scene;
        }

        /// <summary>
        /// Finds the two choose prompts and hides them until RefreshControls shows them for a
        /// round.
        /// </summary>
        private void ChoosePlace(SceneObject mainScene)
        {
            m_scobjChooseHand = mainScene.FindById<SceneObject>("choose.sprite");
            ZALVETIA.Machines.Shared.Utils.SetVisibility(m_scobjChooseHand, false);
            m_textstaticChooseHand = mainScene.FindById<SceneObject>("choose.textsprite");
            ZALVETIA.Machines.Shared.Utils.SetVisibility(m_textstaticChooseHand, false);
        }

        /// <summary>
        /// Builds and initializes a sprite centered on its own frame; it needs a frame sheet after
        /// Initialize, or the size lookup fails.
        /// </summary>
        private static SpriteSceneObject CreateSprite(Slots.Common.SlotsGame game, Evtero.Content.IContentManager contentManager, string name)
        {
            var spr = new SpriteSceneObject(game, contentManager) { SpriteName = name };
            spr.Initialize();

            Size sprSize = spr.SpriteRenderer.SpriteFrameSheet.FrameArray[spr.SpriteRenderer.Frame].Dimension;
            // For an 80x120 frame the origin and position are both (40, 60), so the sprite's
            // top-left corner sits at its parent's origin.
            spr.TransformModel.Origin = new Vector2D(sprSize.Width / 2.0f, sprSize.Height / 2.0f);
            spr.TransformModel.Position = new Vector2D(spr.TransformModel.Origin);
            spr.Size = new Size(sprSize.Width, sprSize.Height);
            spr.DrawOrder = 1;

            return spr;
        }

        /// <summary>
        /// Initializes again only while the game is not disposed, since it is also reached from
        /// animation callbacks and delayed actions.
        /// </summary>
        private void RefreshSprite(SpriteSceneObject spr)
        {
            if (!IsDisposed)
            {
                spr.Initialize();
            }
        }

        /// <summary>
        /// Resets the avatar sprite to the no-avatar placeholder and then asks for the real avatar;
        /// any sheet from an earlier call is dropped first.
        /// </summary>
        private void LoadUserpic()
        {
            if (IsDisposed)
                return;

            if (m_userpicSprite.SpriteRenderer.SpriteFrameSheet != null)
            {
                // Only the avatar's sheet is the game's own; the placeholder's is the content
                // manager's (it has a ResourceInfo), which hands the same sheet out again below.
                if (m_userpicSprite.SpriteRenderer.SpriteFrameSheet.ResourceInfo == null)
                    m_userpicSprite.SpriteRenderer.SpriteFrameSheet.Dispose();
                m_userpicSprite.SpriteRenderer.SpriteFrameSheet = null;
            }

            // The block above always leaves the sheet null, so this branch runs on every call that
            // gets this far.
            if (m_userpicSprite.SpriteRenderer.SpriteFrameSheet == null)
            {
                var noUserPicSprd = CreateSprite(_game, _roundContentManager, GetRoundPath() + "_i_noavatar.spr");
                m_userpicSprite.SpriteRenderer.SpriteFrameSheet = noUserPicSprd.SpriteRenderer.SpriteFrameSheet;
                m_userpicSprite.Initialize();

                // The avatar is requested at the placeholder's size so it replaces it in the same
                // space.
                LoadSocialAvatar(noUserPicSprd.Size);
            }
        }

        /// <summary>
        /// async void, so callers do not wait for it. A null avatar keeps the placeholder, and
        /// failures are swallowed, breaking only when a debugger is attached.
        /// </summary>
        private async void LoadSocialAvatar(Size size)
        {
            try
            {
                SpriteNode avatar = await _userAvatarLoader.LoadAsync(size);
                if (avatar != null)
                {
                    // Applied to the one shared avatar sprite, wherever PressedButton has placed
                    // it by then.
                    m_userpicSprite.SpriteRenderer.SpriteFrameSheet = avatar.SpriteRenderer.SpriteFrameSheet;
                    m_userpicSprite.Initialize();
                }
            }
            catch (Exception)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
            }
        }

        /// <summary>
        /// Fills a 13-entry rank row in Card.card order; the pattern's {0} takes the number 2..10
        /// or the letter j, q, k or a.
        /// </summary>
        private static SpriteSceneObject[] BuildSpriteSuit(string pattern, Slots.Common.SlotsGame game, Evtero.Content.IContentManager contentManager)
        {
            var suit = new SpriteSceneObject[13];
            // Runs for i = 0..8, loading numbers 2..10; e.g. index 8 loads number 10.
            for (var i = 0; i < suit.Length - 4; i++)
            {
                suit[i] = CreateSprite(game, contentManager, String.Format(pattern, i + 2));
            }
            suit[9] = CreateSprite(game, contentManager, String.Format(pattern, "j"));
            suit[10] = CreateSprite(game, contentManager, String.Format(pattern, "q"));
            suit[11] = CreateSprite(game, contentManager, String.Format(pattern, "k"));
            suit[12] = CreateSprite(game, contentManager, String.Format(pattern, "a"));

            return suit;
        }

        /// <summary>
        /// Turns the pressed button into a selection index and marks the seat as the user's; the
        /// base gets the selection index, not the button index.
        /// </summary>
        protected override void OnItemSelected(int btnIndex)
        {
            MiniGamePlugin.Log.Debug("OnItemSelected: btnIndex=" + btnIndex);

            m_lastSelection = GetSelectionForButton(btnIndex);
            PressedButton(btnIndex);
            // Cleared so ShowResults only ever reads the answer to this pick.
            m_lastResponse = null;
            base.OnItemSelected(m_lastSelection);

            ShowPlayers();
        }

        /// <summary>
        /// Fades out the choose prompts, shows the round's info panel from round 2 on, hides every
        /// "sit here" text, and brings in the opponents 400 ms later.
        /// </summary>
        private void ShowPlayers()
        {
            //*
            //* Hide'em all
            var refColor = m_scobjChooseHand.TransformModel.Color;
            var disappearAction = ZALVETIA.Machines.Shared.Utils.BuildAction(m_scobjChooseHand, m_animDisappear, m_actionBuilder, _game);
            disappearAction.Done += () =>
            {
                MiniGamePlugin.SetVisibility(m_scobjChooseHand, false);
                m_scobjChooseHand.TransformModel.Color = refColor;
            };

            var disappearStaticTextAction = ZALVETIA.Machines.Shared.Utils.BuildAction(m_textstaticChooseHand, m_animDisappear, m_actionBuilder, _game);
            disappearStaticTextAction.Done += () =>
            {
                MiniGamePlugin.SetVisibility(m_textstaticChooseHand, false);
                m_textstaticChooseHand.TransformModel.Color = refColor;
            };

            AbstractIntervalAction disappearParallelAction;
            if (_currRound > 1)
            {
                // The info panel starts 200 ms after the prompts start fading, running alongside
                // both fades.
                const int DELAY_MS = 200;
                var infoMessage = m_infoPanelMessages[_currRound - 2];
                var infoTextRunning = ZALVETIA.Machines.Shared.Utils.BuildAction(infoMessage, m_animInfoTextRunning, m_actionBuilder, _game, new Evtero.Graphics.Effects.Mask(_game.RenderSupport));
                infoTextRunning.Beginning += () => MiniGamePlugin.SetVisibility(infoMessage, true);
                infoTextRunning.Done += () => MiniGamePlugin.SetVisibility(infoMessage, false);
                var appearingAction = ZALVETIA.Machines.Shared.Utils.BuildAction(m_infoPanelContainer, m_animInfoPanelApperar, m_actionBuilder, _game);
                appearingAction.Beginning += () => MiniGamePlugin.SetVisibility(m_infoPanelContainer, true);
                appearingAction.Done += () =>
                {
                    // The running text repeats under a mask; the activator is stored so
                    // ShowPlacesAndWins can stop it.
                    var activator = new ActionActivator(_game.FramePulse, new RepeatInterval(infoTextRunning, 0));
                    m_InfoTextRunningActvtr = activator;
                    AddActivator(activator, true);
                };

                var delayInfoPanel = new EmptyIntervalAction(0);
                delayInfoPanel.DurationInMilliseconds = DELAY_MS;
                disappearParallelAction = new ParallelInterval(
                    new SequenceInterval(delayInfoPanel, appearingAction),
                    disappearStaticTextAction,
                    disappearAction);
            }
            else
            {
                disappearParallelAction = new ParallelInterval(
                    disappearStaticTextAction,
                    disappearAction);
            }

            AddActivator(new ActionActivator(_game.FramePulse, disappearParallelAction), true);

            //*
            //* Hide Sit Here
            var statics = m_btnsOfRound[_currRound - 1];
            foreach (var refBttnIndex in statics)
            {
                var playerCompents = m_playersComponents[refBttnIndex];
                MiniGamePlugin.SetVisibility(playerCompents.textstaticSitHere, false);
            }

            //*
            //* Show other players
            BuildDelayedAction(new MiniGamePlugin.DelayedAction(ShowOtherPlayers), 400);
        }

        /// <summary>
        /// Marks a seat as the user's: it disables its button, stops the pulse, writes the user's
        /// short name in black and moves the avatar sprite onto this seat.
        /// </summary>
        private void PressedButton(int btnIndex)
        {
            var refPlayerComponents = m_playersComponents[btnIndex];
            ((Button)_selectionControls[btnIndex]).Enable = false;
            if (m_btnsHighlightActvtr != null)
            {
                m_btnsHighlightActvtr.End();
                m_btnsHighlightActvtr = null;
            }

            //*
            //* Show player userpic and username
            refPlayerComponents.username.TextRenderer.Text = _gameSession.UserInfo.FirstName.GetShortName(8, ".");
            refPlayerComponents.username.TransformModel.Color = Color.Black;
            MiniGamePlugin.SetVisibility(refPlayerComponents.username, true);
            m_userpicSprite.NormalSpriteRenderer.StretchMode = StretchMode.Uniform;
            m_userpicSprite.Size = refPlayerComponents.userpic.Size;
            // The single avatar sprite is placed under this seat's picture slot; LoadUserpic then
            // refreshes its image.
            refPlayerComponents.userpic.AddChild(m_userpicSprite);
            LoadUserpic();
            // int.MaxValue marks the user's seat, so removing its id from m_fakePlayersIds matches
            // nothing.
            refPlayerComponents.playerId = int.MaxValue;
        }

        /// <summary>
        /// Fills every active seat except the user's with a random opponent drawn without
        /// replacement, then fades all their icons in at once.
        /// </summary>
        private void ShowOtherPlayers()
        {
            if (IsDisposed)
                return;

            var bttnsOfRound = m_btnsOfRound[_currRound - 1];
            var playersCount = bttnsOfRound.Length;
            var playerComponents = m_playersComponents;
            // A copy, so drawing here does not shrink the shared pool; only ShowPlacesAndWins
            // removes ids.
            var freePlayerIds = new List<int>(m_fakePlayersIds);
            var showUserIconActions = new List<AbstractIntervalAction>(playersCount);
            var builder = m_actionBuilder;
            var game = _game;
            var animAppear = m_animAppear;
            // Loops over selection indices and maps each to its seat button.
            for (var refBtnIndex = 0; refBtnIndex < playersCount; refBtnIndex++)
            {
                if (m_lastSelection != refBtnIndex)
                {
                    var playerCompnts = playerComponents[GetButtonIndexForSelection(refBtnIndex)];
                    // The pool has 6 - round ids and the loop needs active seats - 1 draws, which
                    // is also 6 - round, so the draw never runs out as long as one id is removed
                    // per round.
                    var randomMonkeyIndex = StaticRandom.Instance.Next(0, freePlayerIds.Count);
                    var monkeyIndex = freePlayerIds[randomMonkeyIndex];
                    freePlayerIds.RemoveAt(randomMonkeyIndex);
                    var playerIcon = m_playerIcons[monkeyIndex];
                    playerCompnts.username.TextRenderer.Text = m_playerNames[monkeyIndex];
                    playerCompnts.username.TransformModel.Color = Color.White;
                    playerCompnts.playerId = monkeyIndex;
                    // Hidden until the appear action begins, then the icon and name show together.
                    MiniGamePlugin.SetVisibility(playerIcon, false);
                    playerCompnts.userpic.AddChild(playerIcon);
                    RefreshSprite(playerIcon);
                    var refcolor = playerIcon.TransformModel.Color;
                    var showUserIconAction = ZALVETIA.Machines.Shared.Utils.BuildAction(playerIcon, animAppear, builder, game);
                    showUserIconAction.Beginning += () =>
                    {
                        MiniGamePlugin.SetVisibility(playerIcon, true);
                        MiniGamePlugin.SetVisibility(playerCompnts.username, true);
                    };
                    // The appear animation changes the icon color, so it is restored for the next
                    // use.
                    showUserIconAction.Done += () => playerIcon.TransformModel.Color = refcolor;
                    showUserIconActions.Add(showUserIconAction);
                }
            }

            var parallelAction = new ParallelInterval(showUserIconActions);
            AddActivator(new ActionActivator(_game.FramePulse, parallelAction), true);
        }

        /// <summary>
        /// Advances the round, resets the seats, and starts the next round's pulse and music, with
        /// the final round behind its video.
        /// </summary>
        private void GotoNextRound()
        {
            _currRound++;
            _cheatOnNextSelection = false;
            // Captured for the video handlers, so they use the round as it was when this method
            // ran.
            var currentRound = _currRound;
            MiniGamePlugin.Log.Debug("GotoNextRound: curr round = " + currentRound);
            // Seats must be reset for the new round before any highlight starts.
            RefreshControls();

            if (currentRound == 5)
            {
                // Round 5 plays a second video; the seat pulse starts only when it stops or ends.
                var video = CreateFullScreenVideo(GetRoundPath() + "movie2.bik", _game, _roundContentManager);
                AddStartVideoHandlers(video);
                video.VideoPlayer.Started += () =>
                {
                    _soundManager.Stop("bg_music" + (currentRound - 1));
                    _soundManager.Play("video_clip" + 2, looped: false);
                };
                video.VideoPlayer.Stopped += () =>
                {
                    _soundManager.Stop("video_clip" + 2);
                    _soundManager.Play("bg_music" + currentRound, looped: true);
                    HighlightButtons();
                };
                video.VideoPlayer.Done += () =>
                {
                    _soundManager.Stop("video_clip" + 2);
                    _soundManager.Play("bg_music" + currentRound, looped: true);
                    HighlightButtons();
                };
                AddFullScreenVideo(video, _rootScene);
                video.VideoPlayer.Start(0);
            }
            else
            {
                HighlightButtons();
                // Round 2 keeps round 1 music. Round 3 stops bg_music1 (3 - 2) and plays
                // bg_music3, and round 4 stops bg_music3 and plays bg_music4.
                if (currentRound != 2)
                {
                    var offset = 1;
                    if (currentRound == 3)
                    {
                        offset = 2;
                    }
                    _soundManager.Stop("bg_music" + (currentRound - offset));
                    _soundManager.Play("bg_music" + currentRound, looped: true);
                }
            }

            UpdateTotalWinText();

            EnableControls(true);
        }

        /// <summary>
        /// Resets every seat for the current round: unlisted seats are hidden with their buttons,
        /// listed seats return to their empty starting state, and the table and prompts are reset.
        /// </summary>
        private void RefreshControls()
        {
            var activeBtnsIndice = m_btnsOfRound[_currRound - 1];
            var playerComponents = m_playersComponents;
            for (var btnIndex = 0; btnIndex < playerComponents.Length; btnIndex++)
            {
                var playerCompnts = playerComponents[btnIndex];
                // IndexOf < 0 means the seat is not in this round's list.
                if (Array.IndexOf(activeBtnsIndice, btnIndex) < 0)
                {
                    playerCompnts.Hide();
                    MiniGamePlugin.SetVisibility(_selectionControls[btnIndex], false);
                }
                else
                {
                    playerCompnts.SetInitialVisibility();
                    MiniGamePlugin.SetVisibility(_selectionControls[btnIndex], true);
                }
            }

            foreach (var btnIndex in activeBtnsIndice)
            {
                var refPlayerComponents2 = playerComponents[btnIndex];
                if (!refPlayerComponents2.initialVisibile)
                {
                    refPlayerComponents2.SetInitialVisibility();
                    MiniGamePlugin.SetVisibility(_selectionControls[btnIndex], true);
                }
            }

            MiniGamePlugin.SetVisibility(m_btnNextRound, false);
            MiniGamePlugin.SetVisibility(m_textstaticNextRound, false);

            MiniGamePlugin.SetVisibility(m_scobjChooseHand, true);
            MiniGamePlugin.SetVisibility(m_textstaticChooseHand, true);

            // Removes last round's community cards and the reused back sprite from the table
            // slots.
            foreach (var tableCard in m_tableCardsPlaceholders)
            {
                tableCard.RemoveAllChildren();
            }

            foreach (var tableCard in m_highlightedTableCards)
            {
                MiniGamePlugin.SetVisibility(tableCard, false);
            }

            // The reward sprite appears from round 5 on.
            if (_currRound == 5)
            {
                var reward = _mainScene.FindById<SceneObject>("money.sprite");
                MiniGamePlugin.SetVisibility(reward, true);
            }
        }

        /// <summary>
        /// Pulses all active seats together; the actions built once in BuildMainScene are reused
        /// each round.
        /// </summary>
        private void HighlightButtons()
        {
            if (IsDisposed)
                return;

            // Does nothing after disposal, since it also runs from video handlers.
            var statics = m_btnsOfRound[_currRound - 1];
            var playerComponents = m_playersComponents;
            var highlightActions = new List<AbstractIntervalAction>(statics.Length);
            foreach (var refBttnIndex in statics)
            {
                highlightActions.Add(playerComponents[refBttnIndex].highlightAction);
            }
            m_btnsHighlightActvtr = new ActionActivator(_game.FramePulse, new ParallelInterval(highlightActions));
            AddActivator(m_btnsHighlightActvtr, true);
        }

        /// <summary>
        /// Returns the stored sprite instances, so a card maps to the same scene object on every
        /// call.
        /// </summary>
        private SpriteSceneObject[] GetCardSprites(Card[] cards)
        {
            var cardSprs = new SpriteSceneObject[cards.Length];
            for (var i = 0; i < cards.Length; i++)
            {
                var card = cards[i];
                cardSprs[i] = m_cardSprites[card.suit][card.card];
            }

            return cardSprs;
        }

        /// <summary>
        /// Uses the latest response to rank seats into places, picks a random deal, and starts the
        /// user's showdown, which then leads to the community cards.
        /// </summary>
        private void ShowResults()
        {
            var game = _game;
            //*
            //* Disable button
            EnableControls(false);

            var response = m_lastResponse;
            // The server's userSelection replaces the local pick from here on.
            m_lastSelection = m_lastResponse.userSelection;
            var userPlayerComponents = m_playersComponents[GetButtonIndexForSelection(m_lastSelection)];
            var iconsCount = m_btnsOfRound[_currRound - 1].Length;
            // Round 5 has two seats, so the values are reduced to two: the user's own value and
            // the first nonzero value at any other index, which stays 0 if there is none.
            if (_currRound == 5)
            {
                var playerIcons = new[] { 0, 0 };
                playerIcons[m_lastSelection] = (int)response.icons[response.userSelection];
                // The opponent takes whichever of the two slots the user does not hold.
                var indexOfest = m_lastSelection == 0 ? 1 : 0;
                for (var i = 0; i < response.icons.Count; i++)
                {
                    if (i != response.userSelection)
                    {
                        var icon = (int)response.icons[i];
                        if (icon != 0)
                        {
                            playerIcons[indexOfest] = icon;
                            break;
                        }
                    }
                }
                response.icons = new List<long>();
                response.icons.Add(playerIcons[0]);
                response.icons.Add(playerIcons[1]);
            }

            // Pads missing values with 0 so every active seat has one.
            for (var i = response.icons.Count; i < iconsCount; i++)
            {
                response.icons.Add(0);
            }

            //*
            //* Compute places
            var iconValues = response.icons.Select(x => (int)x).ToArray();
            var iconPlaces = new int[iconsCount];
            var iconValuesCopy = new int[iconsCount];
            Array.Copy(iconValues, iconValuesCopy, iconsCount);
            for (var place = 0; place < iconsCount; place++)
            {
                var refIndexOfMax = 0;
                var refMaxIcon = iconValuesCopy[refIndexOfMax];
                for (var i = 1; i < iconsCount; i++)
                {
                    // Strict < keeps the first index among equal values, so ties go to the lower
                    // selection index.
                    if (refMaxIcon < iconValuesCopy[i])
                    {
                        refIndexOfMax = i;
                        refMaxIcon = iconValuesCopy[i];
                    }
                }

                iconPlaces[refIndexOfMax] = place;
                // Taking a value out with int.MinValue keeps it from winning any later pass.
                iconValuesCopy[refIndexOfMax] = int.MinValue;
            }

            //*
            //* Prepare card sprites
            var builder = m_actionBuilder;
            var backAnimation = m_animCardBackRotate;
            var frontAnimation = m_animCardFaceRotate;
            // Any of the seven scripted deals may be chosen, no matter which round it is.
            var handsCombination = m_handsCombinations[StaticRandom.Instance.Next(0, m_handsCombinations.Length)];
            // The user's hand is the one scripted for the place the user took.
            var userHand = handsCombination.handsByPlace[iconPlaces[m_lastSelection]];

            // The user's hole cards flip first, and only then do the community cards and opponents
            // follow.
            userPlayerComponents.StartShowdown(GetCardSprites(userHand.cards), backAnimation, frontAnimation, builder, game, this, () =>
                ShowdownCommunityCards(iconsCount, iconPlaces, handsCombination, userPlayerComponents,
                    userHand, builder, game));
        }

        /// <summary>
        /// Deals the five community cards in one sequence, then highlights the user's winning cards
        /// and, when that ends, shows the user's hand, flips the opponents and schedules the
        /// results.
        /// </summary>
        private void ShowdownCommunityCards(int iconsCount, int[] iconPlaces, HandsCombination handsCombination, PlayerComponents userPlayerComponents, Hand userHand, ActionBuilder builder, SlotsGame game)
        {
            if (IsDisposed)
                return;

            var roundPath = GetRoundPath();
            var contentManager = _roundContentManager;
            var eachTimePlayerComponentsn = m_playersComponents;
            var eachTimeResponse = m_lastResponse;
            var animCardAppear = m_animCardAppear;
            var animCardBackRotate = m_animCardBackRotate;
            var animCardFaceRotate = m_animCardFaceRotate;
            var animCardSlide = m_animCardSlide;
            var animCardHighlight = m_animCardHighlight;
            var cardTablePlaceholders = m_tableCardsPlaceholders;
            var showdownActions = new List<AbstractIntervalAction>(11);
            var communityCardSprites = GetCardSprites(handsCombination.communityCards);
            // One back sprite serves cards 0, 3 and 4; each flip removes it before the next appear
            // adds it again.
            var backShowdown = CreateSprite(game, contentManager, roundPath + "_i_shirt.spr");
            // The first card appears face down and flips, with no delay.
            BuildShowdownAnimtn(backShowdown, communityCardSprites[0], cardTablePlaceholders[0], animCardAppear, null, animCardBackRotate, animCardFaceRotate, builder, game, showdownActions);
            //*
            //* Show flop
            for (var distrIndex = 1; distrIndex < 3; distrIndex++)
            {
                // Cards 1 and 2 slide in face up, right after card 0.
                BuildSlideAnimtn(communityCardSprites[distrIndex], cardTablePlaceholders[distrIndex], animCardSlide, builder, game, showdownActions);
            }
            //*
            //* Show turn and river

            for (var distrIndex = 3; distrIndex < 5; distrIndex++)
            {
                // The turn and river each wait 800 ms between appearing and flipping.
                var delayAction = new EmptyIntervalAction(0);
                delayAction.DurationInMilliseconds = 800;
                BuildShowdownAnimtn(backShowdown, communityCardSprites[distrIndex], cardTablePlaceholders[distrIndex], animCardAppear, delayAction, animCardBackRotate, animCardFaceRotate, builder, game, showdownActions);
            }

            //*
            //* Highlight winner's cards
            var animHighlight = new List<AbstractIntervalAction>(5);
            // Only the user's hand is highlighted, using its hole card and community card indices.
            foreach (var index in userHand.playerCardsInvolved)
            {
                var card = userPlayerComponents.highlightedCards[index];
                var colorOld = card.TransformModel.Color;
                var highlight = ZALVETIA.Machines.Shared.Utils.BuildAction(card, animCardHighlight, builder, game);
                highlight.Beginning += () => MiniGamePlugin.SetVisibility(card, true);
                highlight.Done += () => card.TransformModel.Color = colorOld;
                animHighlight.Add(highlight);
            }

            foreach (var index in userHand.communityCardsInvolved)
            {
                var card = m_highlightedTableCards[index];
                var colorOld = card.TransformModel.Color;
                var highlight = ZALVETIA.Machines.Shared.Utils.BuildAction(card, animCardHighlight, builder, game);
                highlight.Beginning += () => MiniGamePlugin.SetVisibility(card, true);
                highlight.Done += () => card.TransformModel.Color = colorOld;
                animHighlight.Add(highlight);
            }

            // All highlights run together as the last step.
            showdownActions.Add(new ParallelInterval(animHighlight));

            //*
            //* Finish everything and show results
            var seqAction = new SequenceInterval(showdownActions);
            var activator = new ActionActivator(game.FramePulse, seqAction);
            Action delgt = null;

            // Removes itself first so it runs once.
            delgt = () =>
            {
                seqAction.Done -= delgt;

                //*
                //* Show user hand
                userPlayerComponents.textHandName.TextRenderer.Text = GetHandName(userHand.name);
                MiniGamePlugin.SetVisibility(userPlayerComponents.textHandName, true);
                userPlayerComponents.textHandDescr.TextRenderer.Text = GetHandDescription(userHand, handsCombination);
                MiniGamePlugin.SetVisibility(userPlayerComponents.textHandDescr, true);
                //*
                //* Animate opponents hands
                for (var refBttnIndex = 0; refBttnIndex < iconsCount; refBttnIndex++)
                {
                    if (m_lastSelection != refBttnIndex)
                    {
                        var playerCompnts = eachTimePlayerComponentsn[GetButtonIndexForSelection(refBttnIndex)];
                        // Each opponent gets the hand scripted for its place.
                        var hand = handsCombination.handsByPlace[iconPlaces[refBttnIndex]];
                        playerCompnts.StartShowdown(GetCardSprites(hand.cards), m_animCardBackRotate, m_animCardFaceRotate, builder, game, this, () =>
                        {
                            playerCompnts.textHandName.TextRenderer.Text = GetHandName(hand.name);
                            MiniGamePlugin.SetVisibility(playerCompnts.textHandName, true);
                            playerCompnts.textHandDescr.TextRenderer.Text = GetHandDescription(hand, handsCombination);
                            MiniGamePlugin.SetVisibility(playerCompnts.textHandDescr, true);
                        });
                    }
                }

                {
                    //*
                    //* Show results
                    const double DELAY_MS = 1000;
                    // Results come 1000 ms after the community sequence ends, not after the
                    // opponents finish flipping.
                    BuildDelayedAction(new MiniGamePlugin.DelayedAction(() =>
                    {
                        // Uses the response captured when the sequence was built.
                        ShowPlacesAndWins(eachTimeResponse, iconPlaces);
                    }), DELAY_MS);
                }
            };

            seqAction.Done += delgt;

            AddActivator(activator, true);
        }

        /// <summary>
        /// Adds four or five steps to the action list: back appear, optional delay, back rotate and
        /// face rotate.
        /// </summary>
        private void BuildShowdownAnimtn(SpriteSceneObject cardBackSprite, SpriteSceneObject cardSprite, SceneObject cardPlaceholder,
            Animation animAppear, EmptyIntervalAction delayAction, Animation animBackRotate, Animation animFaceRotate,
            ActionBuilder actionBuilder, SlotsGame game, List<AbstractIntervalAction> actions)
        {
            // The back's state is saved so that, once restored, the shared back starts the next
            // card from the same transform.
            var prevStateCardBack = ZALVETIA.Machines.Shared.Utils.BackupState(cardBackSprite);
            var simpleShowdownAction = ZALVETIA.Machines.Shared.Utils.BuildAction(cardBackSprite, animAppear, actionBuilder, game);
            // Each action is stored under its animation name in the sprite's Actions.
            cardBackSprite.Actions[animAppear.Name] = simpleShowdownAction;
            simpleShowdownAction.Beginning += () =>
            {
                // The back is added only when its appear begins, because the previous card's
                // rotate must remove it first.
                cardPlaceholder.AddChild(cardBackSprite);
                RefreshSprite(cardBackSprite);
            };
            actions.Add(simpleShowdownAction);
            if (delayAction != null)
                actions.Add(delayAction);

            simpleShowdownAction = ZALVETIA.Machines.Shared.Utils.BuildAction(cardBackSprite, animBackRotate, actionBuilder, game);
            cardBackSprite.Actions[animBackRotate.Name] = simpleShowdownAction;
            // Removes the back, clears its actions and restores its state so it can be reused.
            simpleShowdownAction.Done += () =>
            {
                cardPlaceholder.RemoveChild(cardBackSprite);
                cardBackSprite.Actions.Clear();
                ZALVETIA.Machines.Shared.Utils.RestoreState(cardBackSprite, prevStateCardBack);
            };
            actions.Add(simpleShowdownAction);

            // The face card is added hidden now and shown when its flip begins.
            MiniGamePlugin.SetVisibility(cardSprite, false);
            cardPlaceholder.AddChild(cardSprite);
            RefreshSprite(cardSprite);
            simpleShowdownAction = ZALVETIA.Machines.Shared.Utils.BuildAction(cardSprite, animFaceRotate, actionBuilder, game);
            cardSprite.Actions[animFaceRotate.Name] = simpleShowdownAction;
            simpleShowdownAction.Beginning += () => MiniGamePlugin.SetVisibility(cardSprite, true);
            simpleShowdownAction.Done += () => cardSprite.Actions.Clear();
            actions.Add(simpleShowdownAction);
        }

        /// <summary>
        /// Adds the face card hidden and a slide step that shows it when it begins.
        /// </summary>
        private void BuildSlideAnimtn(SpriteSceneObject cardSprite, SceneObject cardPlaceholder,
            Animation animSlide, ActionBuilder actionBuilder, SlotsGame game, List<AbstractIntervalAction> actions)
        {
            MiniGamePlugin.SetVisibility(cardSprite, false);
            cardPlaceholder.AddChild(cardSprite);
            RefreshSprite(cardSprite);
            var action = ZALVETIA.Machines.Shared.Utils.BuildAction(cardSprite, animSlide, actionBuilder, game);
            cardSprite.Actions[animSlide.Name] = action;
            action.Beginning += () => MiniGamePlugin.SetVisibility(cardSprite, true);
            action.Done += () => cardSprite.Actions.Clear();
            actions.Add(action);
        }

        /// <summary>
        /// Shows each seat's place plate and win text, marks the last seat, plays the result sound,
        /// then either finishes the bonus or brings in the next-round button.
        /// </summary>
        private void ShowPlacesAndWins(BonusLevelResponse response, int[] iconPlaces)
        {
            if (IsDisposed)
            {
                return;
            }

            // From round 2 on, the info panel fades out, its message leaves the main scene, and
            // the running text stops.
            if (_currRound > 1)
            {
                var refColor = m_infoPanelContainer.TransformModel.Color.Argb;
                var infoRemoveAction = ZALVETIA.Machines.Shared.Utils.BuildAction(m_infoPanelContainer, m_animDisappear, m_actionBuilder, _game);
                infoRemoveAction.Done += () =>
                {
                    MiniGamePlugin.SetVisibility(m_infoPanelContainer, false);
                    m_infoPanelContainer.TransformModel.Color = new Color(refColor);
                    RemoveFromMainScene(m_infoPanelMessages[_currRound - 2], false);

                    if (m_InfoTextRunningActvtr != null)
                    {
                        m_InfoTextRunningActvtr.Stop();
                        m_InfoTextRunningActvtr = null;
                    }
                };
                AddActivator(new ActionActivator(_game.FramePulse, infoRemoveAction), true);
            }

            //*
            //* Show what user won/lost
            var refBttnsAmount = m_btnsOfRound[_currRound - 1].Length;
            var refPlayerComponents = m_playersComponents;
            // The user wins if the level amount is nonzero and the user did not take the last
            // place.
            var refUserWon = Math.Abs(response.levelAmount) > 0 && iconPlaces[m_lastSelection] < refBttnsAmount - 1;
            // btnIndex here is a selection index, mapped to its seat.
            for (var btnIndex = 0; btnIndex < refBttnsAmount; btnIndex++)
            {
                var refPlayerComponents2 = refPlayerComponents[GetButtonIndexForSelection(btnIndex)];
                SpriteSceneObject placePlate;
                var place = iconPlaces[btnIndex];
                // Exactly one seat has place active seats - 1, the last place.
                var playerIsLoser = place >= refBttnsAmount - 1;
                var plateIsLastPlate = _currRound >= 1 & playerIsLoser;
                MiniGamePlugin.SetVisibility(refPlayerComponents2.username, false);
                if (plateIsLastPlate)
                {
                    // The user's seat shows the no-win text; an opponent in last place shows the
                    // lose text.
                    MiniGamePlugin.SetVisibility((btnIndex == response.userSelection) ? refPlayerComponents2.textstaticNoWin : refPlayerComponents2.textstaticLose, true);
                    placePlate = m_placePlateLost;
                    // The shared lose overlay moves to this button, and the seat keeps a reference
                    // so Hide can remove it.
                    refPlayerComponents2.button.AddChild(m_spriteHighlightedLostBtn);
                    RefreshSprite(m_spriteHighlightedLostBtn);
                    refPlayerComponents2.spriteHighlightedLostBtn = m_spriteHighlightedLostBtn;
                    // The last opponent's id leaves the pool so it is not drawn again.
                    m_fakePlayersIds.Remove(refPlayerComponents2.playerId);
                }
                else
                {
                    if (playerIsLoser)
                    {
                        placePlate = m_placePlateLost;
                        refPlayerComponents2.button.AddChild(m_spriteHighlightedLostBtn);
                        RefreshSprite(m_spriteHighlightedLostBtn);
                        refPlayerComponents2.spriteHighlightedLostBtn = m_spriteHighlightedLostBtn;
                        m_fakePlayersIds.Remove(refPlayerComponents2.playerId);
                    }
                    else
                    {
                        // The plate is picked by place, e.g. place 0 uses the first plate.
                        placePlate = m_placesPlates[place];
                        MiniGamePlugin.SetVisibility(refPlayerComponents2.spriteHighlightedBtn, true);
                        // Fireworks run only in a won round 5, which has a single non-last seat,
                        // so they are built once.
                        if (_currRound == 5 && refUserWon)
                        {
                            var list = new List<AbstractIntervalAction>(3);
                            var textureFolder = GetRoundPath();
                            for (var i = 0; i < 3; i++)
                            {
                                var blowPlace = m_mainSceneContainer.FindById<SceneObject>(string.Format("fireworks{0}.placeholder", i + 1));
                                var blowPos = new Vector2D(blowPlace.Size.Width / 2.0f, blowPlace.Size.Height / 2.0f);
                                var particles = new Evtero.Scene.V1.ParticleSceneObject(_game, _roundContentManager, textureFolder + string.Format("fireorks{0}.pex", i + 1));
                                blowPlace.AddChild(particles);
                                particles.ParticleSystem.EmitterPosition = blowPos;
                                // Each emitter is centered in its placeholder and repeated until
                                // BuildFinishScene stops it.
                                list.Add(new RepeatInterval(new ParticlesAction(particles.ParticleSystem), 0));
                            }
                            m_5thRoundActvtr = new ActionActivator(_game.FramePulse, new ParallelInterval(list));
                            m_5thRoundActvtr.Start();
                        }
                    }
                    // The user's seat shows "you win" where that text exists; other seats show the
                    // plain win text.
                    if (refPlayerComponents2.textstaticYouWin != null)
                    {
                        MiniGamePlugin.SetVisibility((btnIndex == response.userSelection) ? refPlayerComponents2.textstaticYouWin : refPlayerComponents2.textstaticWin, true);
                    }
                    else
                    {
                        MiniGamePlugin.SetVisibility(refPlayerComponents2.textstaticWin, true);
                    }
                    MiniGamePlugin.SetVisibility(refPlayerComponents2.textWin, true);
                    // The seat's value is shown as a whole number with comma separators.
                    refPlayerComponents2.textWin.TextRenderer.Text = ZALVETIA.Machines.StringFormater.StringSeparatedByCommaFromNumber((int)response.icons[btnIndex]);
                }
                refPlayerComponents2.place.AddChild(placePlate);
                RefreshSprite(placePlate);
            }
            ((Button)_selectionControls[GetButtonIndexForSelection(m_lastSelection)]).Enable = true;

            // Plays the win or lose sound by refUserWon.
            _soundManager.Play(refUserWon ? "item_win" : "item_lose", false);

            // The total comes from the server amount and is shown right away.
            _totalWin2 = response.amount;
            UpdateTotalWinText();

            // A bonus state of "CLOSED" (any case) ends the game; any other state offers the next
            // round.
            if (response.bonusState != null && response.bonusState.ToUpperInvariant().Equals("CLOSED"))
            {
                // Ends the bonus with the response totals and the win flag, passing 4000 to
                // Finish.
                Finish(new FinishResult(response.totalWin, response.totalbet, refUserWon, true), 4000);
            }
            else
            {
                var refColor = m_btnNextRound.TransformModel.Color;
                var animAppear = m_animAppear;
                var animlist = new ParallelInterval(
                    ZALVETIA.Machines.Shared.Utils.BuildAction(m_btnNextRound, animAppear, m_actionBuilder, _game),
                    ZALVETIA.Machines.Shared.Utils.BuildAction(m_textstaticNextRound, animAppear, m_actionBuilder, _game));
                var beforeAppearingnextBttnCompleting = new EmptyIntervalAction(0);
                // The next-round button fades in 2000 ms after the results appear.
                beforeAppearingnextBttnCompleting.DurationInMilliseconds = 2000;
                //Delay button
                var animlistretunBttn = new SequenceInterval(beforeAppearingnextBttnCompleting, animlist);
                animlist.Beginning += () =>
                {
                    MiniGamePlugin.SetVisibility(m_btnNextRound, true);
                    MiniGamePlugin.SetVisibility(m_textstaticNextRound, true);
                };
                // Restores the colors the appear animation changed.
                animlistretunBttn.Done += () =>
                {
                    m_btnNextRound.TransformModel.Color = refColor;
                    m_textstaticNextRound.TransformModel.Color = refColor;
                };
                AddActivator(new ActionActivator(_game.FramePulse, animlistretunBttn), true);
            }
        }

        /// <summary>
        /// Stops the current round's music before the base shows the finish screen.
        /// </summary>
        protected override void ShowFinishScreen(FinishResult result)
        {
            if (_soundManager != null)
            {
                _soundManager.Stop("bg_music" + _currRound);
            }
            base.ShowFinishScreen(result);
        }

        /// <summary>
        /// Keeps the response for ShowResults, which reads it from the field.
        /// </summary>
        protected override void OnSelectionResponse(BonusLevelResponse response, int localSelection)
        {
            m_lastResponse = response;
            ShowResults();
        }

        /// <summary>
        /// Also writes the current round number each time the total is refreshed.
        /// </summary>
        protected override void UpdateTotalWinText()
        {
            base.UpdateTotalWinText();
            m_textRound.TextRenderer.Text = String.Concat(_currRound);
        }

        /// <summary>
        /// Collects the hand's used hole cards, then its used community cards, sorted by rank from
        /// high to low.
        /// </summary>
        private List<Card> GetCardsInvolved(Hand hand, HandsCombination communityCards)
        {
            var cards = new List<Card>(hand.communityCardsInvolved.Length + hand.playerCardsInvolved.Length);
            foreach (var index in hand.playerCardsInvolved)
            {
                cards.Add(hand.cards[index]);
            }
            foreach (var index in hand.communityCardsInvolved)
            {
                cards.Add(communityCards.communityCards[index]);
            }
            // Returns 1 when c1 ranks lower, so higher ranks come first; e.g. J, 7, 10, 9, 8 sorts
            // to J, 10, 9, 8, 7.
            cards.Sort(new Comparison<Card>((Card c1, Card c2) => { return c1.card < c2.card ? 1 : (c1.card > c2.card ? -1 : 0); }));

            return cards;
        }

        /// <summary>
        /// A losing finish shows the round reached; a winning one stops the fireworks.
        /// </summary>
        protected override SceneObject BuildFinishScene(bool isWinning)
        {
            SceneObject scene = base.BuildFinishScene(isWinning);
            if (!isWinning)
            {
                scene.FindById<BitmapTextSceneObject>("round.text").TextRenderer.Text = String.Concat(_currRound);
            }
            else if (m_5thRoundActvtr != null)
            {
                m_5thRoundActvtr.Stop();
                m_5thRoundActvtr = null;
            }

            return scene;
        }

        /// <summary>
        /// A scripted deal: the hands by place plus the five community cards.
        /// </summary>
        private struct HandsCombination
        {
            internal readonly Hand[] handsByPlace;
            internal readonly Card[] communityCards;

            internal HandsCombination(Hand[] handsByPlace, Card[] communityCards)
            {
                this.handsByPlace = handsByPlace;
                this.communityCards = communityCards;
            }
        }

        /// <summary>
        /// Two hole cards plus the indices of the cards that make the hand, and its name.
        /// </summary>
        private struct Hand
        {
            internal readonly Card[] cards;
            internal readonly int[] playerCardsInvolved;
            internal readonly int[] communityCardsInvolved;
            internal readonly HAND_NAME name;

            /// <summary>
            /// Community indices come before hole-card indices in the argument order.
            /// </summary>
            internal Hand(Card first, Card second, int[] communityCardsInvolved, int[] playerCardsInvolved, HAND_NAME name)
            {
                cards = new Card[2];
                cards[0] = first;
                cards[1] = second;
                this.communityCardsInvolved = communityCardsInvolved;
                this.playerCardsInvolved = playerCardsInvolved;
                this.name = name;
            }
        }

        /// <summary>
        /// Suit index 0..3 and rank index 0..12, where 0 is rank 2 and 12 is ace.
        /// </summary>
        private struct Card
        {
            internal readonly int suit;
            internal readonly int card;

            /// <summary>
            /// For ranks 2 to 10: ("c", 10) gives suit 0, rank 8. Face cards must use the string
            /// form.
            /// </summary>
            internal Card(string suit, int card)
                : this(GetSuitIndex(suit), card - 2)
            {
                // Runs after the range check, so 11 and 12 pass it (indices 9, 10) but are
                // rejected here.
                if (card > 10)
                {
                    throw new ArgumentException();
                }
            }

            internal Card(string suit, string card)
                : this(GetSuitIndex(suit), GetCardIndex(card))
            {
            }

            /// <summary>
            /// Any suit outside 0..3 or rank outside 0..12 throws.
            /// </summary>
            private Card(int suit, int card)
            {
                if (suit < 0 || suit > 3 || card < 0 || card > 12)
                {
                    throw new ArgumentException();
                }
                this.suit = suit;
                this.card = card;
            }

            /// <summary>
            /// Maps the letters c, s, d and h to 0..3; any other input throws.
            /// </summary>
            private static int GetSuitIndex(string suit)
            {
                switch (suit)
                {
                    case "c":
                        return 0;
                    case "s":
                        return 1;
                    case "d":
                        return 2;
                    case "h":
                        return 3;
                    default:
                        throw new ArgumentException();
                }
            }

            /// <summary>
            /// J, Q, K and A map to 9..12; anything else throws.
            /// </summary>
            private static int GetCardIndex(string card)
            {
                switch (card)
                {
                    case "J":
                        return 9;
                    case "Q":
                        return 10;
                    case "K":
                        return 11;
                    case "A":
                        return 12;
                    default:
                        throw new ArgumentException();
                }
            }
        }

        /// <summary>
        /// Display text per hand name; values outside the enum give an empty string.
        /// </summary>
        private string GetHandName(HAND_NAME name)
        {
            switch (name)
            {
                case HAND_NAME.ROYAL_FLUSH:
                    return "Royal Flush";
                case HAND_NAME.STRAIGHT_FLUSH:
                    return "Straight flush";
                case HAND_NAME.QUADS:
                    return "Four of a kind";
                case HAND_NAME.FULL_HOUSE:
                    return "Full house";
                case HAND_NAME.FLUSH:
                    return "Flush";
                case HAND_NAME.STRAIGHT:
                    return "Straight";
                case HAND_NAME.TRIPS:
                    return "Three of a kind";
                case HAND_NAME.TWO_PAIR:
                    return "Two pair";
                case HAND_NAME.ONE_PAIR:
                    return "One pair";
                case HAND_NAME.HIGH_CARD:
                    return "High card";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Suit index to name, in the same order as GetSuitIndex.
        /// </summary>
        private string GetSuitName(Card card)
        {
            switch (card.suit)
            {
                case 0:
                    return "Clubs";
                case 1:
                    return "Spades";
                case 2:
                    return "Diamonds";
                case 3:
                    return "Hearts";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Ranks below index 9 show as numbers, e.g. index 8 shows "10"; 9..12 show as letters.
        /// </summary>
        private string GetCardName(Card card)
        {
            if (card.card < 9)
            {
                // String.Concat of an int gives its decimal text.
                return String.Concat(card.card + 2);
            }
            switch (card.card)
            {
                case 9:
                    return "J";
                case 10:
                    return "Q";
                case 11:
                    return "K";
                case 12:
                    return "A";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Builds the hand detail from the rank-sorted used cards, e.g. a flush of A, K, Q, 10 and
        /// 8 of hearts gives "Hearts".
        /// </summary>
        private string GetHandDescription(Hand hand, HandsCombination communityCards)
        {
            switch (hand.name)
            {
                case HAND_NAME.ROYAL_FLUSH:
                    return "";
                case HAND_NAME.STRAIGHT_FLUSH:
                case HAND_NAME.FLUSH:
                    return GetSuitName(GetCardsInvolved(hand, communityCards)[0]);
                case HAND_NAME.FULL_HOUSE:
                    {
                        var cards = GetCardsInvolved(hand, communityCards);
                        // Uses the first and fourth sorted cards, e.g. K K K 8 8 gives "K's over
                        // 8's".
                        return GetCardName(cards[0]) + "'s over " + GetCardName(cards[3]) + "'s";
                    }
                case HAND_NAME.QUADS:
                case HAND_NAME.TRIPS:
                case HAND_NAME.ONE_PAIR:
                    {
                        var cards = GetCardsInvolved(hand, communityCards);
                        return GetCardName(cards[0]) + "'s";
                    }
                case HAND_NAME.STRAIGHT:
                    {
                        var cards = GetCardsInvolved(hand, communityCards);
                        // A straight sorted J, 10, 9, 8, 7 gives "J High".
                        return GetCardName(cards[0]) + " High";
                    }
                case HAND_NAME.TWO_PAIR:
                    {
                        var cards = GetCardsInvolved(hand, communityCards);
                        // Uses the first and third sorted cards.
                        return GetCardName(cards[0]) + "'s and " + GetCardName(cards[2]) + "'s";
                    }
                case HAND_NAME.HIGH_CARD:
                    {
                        var cards = GetCardsInvolved(hand, communityCards);
                        return GetCardName(cards[0]);
                    }
                default:
                    return "";
            }
        }

        /// <summary>
        /// Ordered from strongest (0) to weakest (9).
        /// </summary>
        private enum HAND_NAME
        {
            ROYAL_FLUSH = 0,
            STRAIGHT_FLUSH = 1,
            QUADS = 2,
            FULL_HOUSE = 3,
            FLUSH = 4,
            STRAIGHT = 5,
            TRIPS = 6,
            TWO_PAIR = 7,
            ONE_PAIR = 8,
            HIGH_CARD = 9
        }

        /// <summary>
        /// Callback type for the end of a seat's showdown.
        /// </summary>
        private delegate void ShowdownFinished();

        /// <summary>
        /// The scene objects and state of one seat, indexed by seat button; reset by Hide and
        /// SetInitialVisibility and animated by StartShowdown.
        /// </summary>
        private class PlayerComponents
        {
            /// <summary>
            /// The opponent id shown at this seat, or int.MaxValue for the user's seat.
            /// </summary>
            internal int playerId;
            /// <summary>
            /// False after the seat is fully hidden, true after it is reset to its starting state.
            /// </summary>
            internal bool initialVisibile;
            internal SceneObject textstaticSitHere;
            internal SceneObject textstaticLose;
            internal SceneObject textstaticWin;
            internal SceneObject textstaticYouWin;
            internal SceneObject textstaticNoWin;
            internal BitmapTextSceneObject textWin;
            internal SceneObject place;
            internal SceneObject userpic;
            internal BitmapTextSceneObject username;
            internal BitmapTextSceneObject textHandDescr;
            internal BitmapTextSceneObject textHandName;
            internal Button button;
            internal SpriteSceneObject spriteHighlightedBtn;
            internal SpriteSceneObject spriteHighlightedLostBtn;
            internal AbstractIntervalAction highlightAction;
            private ActionActivator m_activator;

            internal void SetInitialVisibility()
            {
                Hide(false);
            }

            internal void Hide()
            {
                Hide(true);
            }

            /// <summary>
            /// totally = true hides the seat entirely; false resets it to its starting look with
            /// "sit here" and both card backs visible. Both clear the plate and picture slots and
            /// every win or lose mark.
            /// </summary>
            private void Hide(bool totally)
            {
                initialVisibile = !totally;
                place.RemoveAllChildren();
                userpic.RemoveAllChildren();
                foreach (var refTable in cardsPlaceholders)
                {
                    // Works on a copy, since children are removed while looping; only face cards
                    // are removed, never the seat's own backs.
                    foreach (var refCard in refTable.Children.Cast<SceneObject>().ToList())
                    {
                        if (!ZALVETIA.Machines.Shared.Utils.Contains(cardBacks, refCard))
                        {
                            refTable.RemoveChild(refCard);
                        }
                    }
                }

                ZALVETIA.Machines.Shared.Utils.SetVisibility(textstaticSitHere, !totally);
                ZALVETIA.Machines.Shared.Utils.SetVisibility(cardBacks[0], !totally);
                ZALVETIA.Machines.Shared.Utils.SetVisibility(cardBacks[1], !totally);
                ZALVETIA.Machines.Shared.Utils.SetVisibility(username, false);
                ZALVETIA.Machines.Shared.Utils.SetVisibility(highlightedCards[0], false);
                ZALVETIA.Machines.Shared.Utils.SetVisibility(highlightedCards[1], false);
                ZALVETIA.Machines.Shared.Utils.SetVisibility(textstaticLose, false);
                ZALVETIA.Machines.Shared.Utils.SetVisibility(textstaticWin, false);
                if (textstaticYouWin != null)
                {
                    ZALVETIA.Machines.Shared.Utils.SetVisibility(textstaticYouWin, false);
                }

                ZALVETIA.Machines.Shared.Utils.SetVisibility(textWin, false);
                ZALVETIA.Machines.Shared.Utils.SetVisibility(textHandDescr, false);
                ZALVETIA.Machines.Shared.Utils.SetVisibility(textHandName, false);
                ZALVETIA.Machines.Shared.Utils.SetVisibility(spriteHighlightedBtn, false);
                // Takes the shared lose overlay off this button if the seat held it.
                if (spriteHighlightedLostBtn != null)
                {
                    button.RemoveChild(spriteHighlightedLostBtn);
                    spriteHighlightedLostBtn = null;
                }
            }

            /// <summary>
            /// Flips each hole card in turn, back animation then face animation, as one sequence,
            /// and calls showdownFinished when it ends.
            /// </summary>
            internal void StartShowdown(SpriteSceneObject[] cardSprites, Animation animDesc1, Animation animDesc2,
                ActionBuilder actionBuilder, SlotsGame game, MiniGame7 miniGame, ShowdownFinished showdownFinished = null)
            {
                var simpleShowdownActions = new List<AbstractIntervalAction>(4);
                for (var i = 0; i < cardSprites.Length; i++)
                {
                    //*
                    //* Show card backs and animate flipbook
                    var cardBackSprite = cardBacks[i];
                    // The back's state is restored after its animation hides it, so the next round
                    // starts with it unchanged.
                    var prevStateCardBack = ZALVETIA.Machines.Shared.Utils.BackupState(cardBackSprite);
                    var simpleShowdownAction = ZALVETIA.Machines.Shared.Utils.BuildAction(cardBackSprite, animDesc1, actionBuilder, game);
                    simpleShowdownAction.Done += () =>
                    {
                        MiniGamePlugin.SetVisibility(cardBackSprite, false);
                        ZALVETIA.Machines.Shared.Utils.RestoreState(cardBackSprite, prevStateCardBack);
                    };
                    simpleShowdownActions.Add(simpleShowdownAction);

                    //*
                    //* Show cards and adjust cards appearance
                    var cardSprite = cardSprites[i];
                    MiniGamePlugin.SetVisibility(cardSprite, false);
                    // The face is added hidden and shown when its animation begins.
                    cardsPlaceholders[i].AddChild(cardSprite);
                    miniGame.RefreshSprite(cardSprite);
                    simpleShowdownAction = ZALVETIA.Machines.Shared.Utils.BuildAction(cardSprite, animDesc2, actionBuilder, game);
                    simpleShowdownAction.Beginning += () => MiniGamePlugin.SetVisibility(cardSprite, true);
                    simpleShowdownActions.Add(simpleShowdownAction);
                }

                //*
                //* Show results and highlight winner cards
                var seqAction = new SequenceInterval(simpleShowdownActions);
                m_activator = new ActionActivator(game.FramePulse, seqAction);
                Action delgt = null;

                // The handler removes itself only when a callback was given.
                delgt = () =>
                {
                    m_activator = null;
                    if (showdownFinished != null)
                    {
                        showdownFinished();
                        seqAction.Done -= delgt;
                    }
                };

                seqAction.Done += delgt;

                // Started directly rather than through the plugin's AddActivator.
                m_activator.Start();
            }

            /// <summary>
            /// Two entries each, one per hole card, indexed to match Hand.cards and
            /// playerCardsInvolved.
            /// </summary>
            internal readonly SceneObject[] highlightedCards = new SceneObject[2];
            internal readonly SceneObject[] cardsPlaceholders = new SceneObject[2];
            internal readonly SceneObject[] cardBacks = new SceneObject[2];
        }
    }
}
