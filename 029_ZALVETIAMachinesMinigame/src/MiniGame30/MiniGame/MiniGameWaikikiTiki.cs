/*
 * Builds and runs the single pick round of minigame 30. Create does the base setup and then
 * CreateRound, which builds a WaikikiTikiRound from the "round" config element and the round scene
 * file. It subscribes to the round's selection and finish events, then either restores earlier
 * picks or shows the intro popup, and finally attaches the round scene to the main scene. Start is
 * empty, so the round is already live once Create returns. When the finish animation completes,
 * the result is passed to Finish.
 */
using System.IO;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.API.Model.Machine;
using Slots.Common.Plugin;
using Slots.Common.Machines;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Components;
using Evtero.Scene.V2;
using Evtero.Xml;
using Evtero.Utils;
using EventArgs = System.EventArgs;
using System;
using ZALVETIA.Machines.Sound;
using Evtero.Scene.V3;
using ContentSystem;

namespace ZALVETIA.Machines.Minigame.MiniGame30.MiniGame
{
    public class MiniGameWaikikiTiki : SmartMiniGamePluginV2
	{
        public MiniGameWaikikiTiki(IGameService gameService, MinigameStartParams startParams, IDispatcher dispatcher, SlotsGame game, IContentManager commonContentManager)
			: base(1, 30, gameService, startParams, dispatcher, game, commonContentManager)
        {
        }

        public override void Create()
        {
            base.Create();
            // The round is built from the start message as soon as base setup has finished.
            CreateRound(_bonusStartGameMessage);
        }

        public override void Start()
        {
        }

        void CreateRound(BonusLevelResponse response)
        {
            // A missing config file or root gives a null element, which is handed to the round
            // unchanged.
            XmlNode element = (m_configFile != null && m_configFile.Root != null) ?
                m_configFile.Root.Element("round") : null;
            _currRound = 1;
            // The round id is fixed at 1, and the scene path resolves to
            // "<bonusPath>/round/scene.object".
            m_currentRound = new WaikikiTikiRound(_game, GetRoundPath() + "scene.object", element, _currRound);
            m_currentRound.Create(
                _roundContentManager,
                response,
                _soundManager,
                _startParams
            );

            m_currentRound.RoundItemSelected += RoundItemSelected;
            m_currentRound.FinishAnimationCompleted += OnFinishAnimationCompleted;
            // Restore runs only when the minigame is restored and the response carries icons. A
            // restored session without icons gets the intro popup like a fresh one.
            if (m_isMinigameRestored && response.icons != null)
            {
                // Background music is started here, looping, only on the restore path.
                _soundManager.Play("bg_music", true, false);
                m_currentRound.Restore(response);
            }
            else
            {
                m_currentRound.PopupRound.ShowIntroScene();
            }


            _mainScene.AddChild( m_currentRound.Scene as SceneObject );
        }

        void OnFinishAnimationCompleted(object sender, EventArgs e)
        {
            // Unsubscribing first means a repeated finish event cannot call Finish a second time.
            m_currentRound.FinishAnimationCompleted -= OnFinishAnimationCompleted;
            // Total win and bet are read from m_response, and the win index from the round that
            // raised the event. The 2000 is passed through to Finish as is.
            Finish(new FinishResult(m_response.totalWin, m_response.totalbet, true, true), ((WaikikiTikiRound)sender).WinIndex, 2000);
        }    

        protected override string GetRoundPath()
        {
            return _bonusPath + "/round/";
        }

        public override void CreateLoadingScreen()
        {
            IContentProvider assetPackage = _game.GetContentProvider(this.GetPackageName());
            _loadingScreen = new LoadingScreenV2(_game, assetPackage);
        }

    }
}
