/*
 * Plays a pick round over three present buttons. Create builds three hidden button/result pairs
 * from present.object and result.object and sets the pick count from the response. It also hooks a
 * per-frame callback that cycles random present animations across the buttons. Each tap queues its
 * button index and a position; StartSelectedAnimation takes them in the same order, moves the
 * matching result scene there and shows the level amount. The last pick shows all three slots and
 * raises the finish event. When an existing scene is reused, SetScene must be called before
 * Create.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using ContentSystem;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Ext.Utils;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;

using SceneObject = Evtero.Scene.V2.SceneObject;
using Evtero.Resource.Scene.V2;
using ZALVETIA.Machines.Minigame.MiniGame40.Plugin;
using Evtero.Components;
using Evtero.Xml;
using Evtero.Events;
using Evtero.Audio;
using Evtero.Resource;
using Evtero.Ext;
using Evtero;
using Evtero.Utils;
using Evtero;
using Evtero.Fsm;
using System.Linq;


namespace ZALVETIA.Machines.Minigame.MiniGame40.Plugin.MiniGame
{
    public class RoundMG40 : Round
    {
		/// <summary>
		/// Public pick counter that MiniGame40 increments after each selection.
		/// </summary>
		public int countSelections = 0;
		/// <summary>
		/// Gates the present cycle; it is set by MiniGame40 after the lobby finishes, or by Create
		/// when the round builds its own scene.
		/// </summary>
		public bool AllowShowPresents = false;

		private const int CountScene = 3;

		public RoundMG40(SlotsGame game, string path, XmlNode config, int roundId = 1) : base(game, path, config, roundId)
		{
		}

		/// <summary>
		/// FIFO of taps as (button index, position); each StartSelectedAnimation call takes one, so
		/// a tap must come first, because Dequeue throws on an empty queue.
		/// </summary>
		private readonly Queue<Tuple<int, Vector2D>> positions_presents = new Queue<Tuple<int, Vector2D>>();
		/// <summary>
		/// Entry i holds slot i's button, result scene and result text.
		/// </summary>
		private readonly List<Tuple<RoundItem, SceneObject, BitmapTextSceneObject>> m_tuplesScene = new List<Tuple<RoundItem, SceneObject, BitmapTextSceneObject>>(CountScene);
		
		/// <summary>
		/// Restored state is handled in Create through startParams.IsRestored.
		/// </summary>
		public override void Restore(BonusLevelResponse mBonusStartGameMessage)
		{			
		}


		public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
		{
			if (IsDestroyed) return;
			
			var tuple = positions_presents.Dequeue();
			var removeIndex = tuple.Item1;

			// Final pick: the picked slot shows the level amount at the tapped position, and every
			// other slot hides its button, returns to the button position and clears its text; all
			// result scenes then play "anim".
			if (isMinigameFinished)
			{				
				for (var i = 0; i < CountScene; i++)
				{
					var itemScene = m_tuplesScene[i].Item2;
					var stateResult = itemScene.StateMachine.FindStateById<AbstractState>("anim");
					if (removeIndex == i)
					{
						itemScene.TransformModel.Position = tuple.Item2;
						m_tuplesScene[i].Item3.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(response.levelAmount);					
						
						// Fires once when the picked slot's anim finishes: the total amount goes
						// to the win text, then the finish event is raised.
						EventUtils.SubscribeFireOnceEvent(
							a => stateResult.EnterAction.Done += a,
							a => stateResult.EnterAction.Done -= a,
							() =>
							{
								m_winText.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(response.amount);
								Shared.Utils.FixTextScale(m_winText);
								OnFinishAnimationCompleted();
							});
					}
					else
					{
						m_tuplesScene[i].Item1.Visible = false;
						itemScene.TransformModel.Position = m_tuplesScene[i].Item1.ButtonWorldPosion;
						m_tuplesScene[i].Item3.TextRenderer.Text = "";
					}
					
					// World parameters are recomputed right after the move so that the animation
					// starts from the new position.
					if (itemScene.Parent != null)
						itemScene.TransformModel.CalculateWorldParams(itemScene.Parent.TransformModel);
					Shared.Utils.SetVisibility(itemScene, true);
					itemScene.StateMachine.SendEvent(new ParamEvent<string>(stateResult.Id));
				}
			}
			else
			{
				// Non-final pick: only the picked slot's result is shown, and it returns to
				// "static" once anim is done.
				var itemScene = m_tuplesScene[removeIndex].Item2;
				itemScene.TransformModel.Position = tuple.Item2;
				m_tuplesScene[removeIndex].Item3.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(response.levelAmount);
				Shared.Utils.SetVisibility(itemScene, true);
			
				var stateResult = itemScene.StateMachine.FindStateById<AbstractState>("anim");
				EventUtils.SubscribeFireOnceEvent(
					a => stateResult.EnterAction.Done += a,
					a => stateResult.EnterAction.Done -= a,
					() =>
					{
						m_winText.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(response.amount);
						Shared.Utils.FixTextScale(m_winText);
						itemScene.StateMachine.SendEvent(new ParamEvent<string>("static"));
					});				
				itemScene.StateMachine.SendEvent(new ParamEvent<string>(stateResult.Id));
			}

			SoundManager.Play("item_level2", false, false);		
		}

		/// <summary>
		/// The first active frame records the start time of the present cycle.
		/// </summary>
		private bool m_needRememberTime = true;
        /// <summary>
        /// True only when Create built its own scene; MiniGame40 then attaches that scene.
        /// </summary>
        public bool IsNeedAddScene = false;
        /// <summary>
        /// Cleared on the last pick to stop the present cycle.
        /// </summary>
        private bool m_isNeedAddPresents = true;

		public void SetScene(SceneObject scene, IContentManager contentManager, ISoundManager soundManager)
		{
			m_scene = scene;
			m_contentManager = contentManager;
			SoundManager = soundManager;
        }

		public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, MinigameStartParams startParams)
		{
			if (IsDestroyed) return;
            
            // With no scene handed over, a null contentManager returns before anything is built.
            if (m_scene == null)
            {
                if (contentManager == null)
                {
                    return;
                }
                base.Create(contentManager, response, soundManager, startParams);
				
                IsNeedAddScene = true;
                AllowShowPresents = true;
            }
            else
            {
                // The lobby's scene, handed over, gets the popups that base.Create makes: its finish popup shows there.
                PopupRound = new PopupsRound();
                PopupRound.Create(this, Game, contentManager, m_configReader);
            }
            
            InitTextPattern(response);

            int idFromResponse;
            // Если восстановление игры.
            if (startParams.IsRestored)
            {
                // Сохранение пользовательского выбора
                int userChise = response.GetAdditionalValue("USER_CHOISE_IN_NEW_LEWEL", 0);
                // Получение иконок для дополнительных раундов
                var restoreIcons = response.GetAdditionalValueList<int>("RESTORE_ICONS");
                // Получение ID иконки, соответствующей пользовательскому выбору
                idFromResponse = restoreIcons[userChise];
                // Вычитание числа выказанных подарков.
                if (response.values != null)
                    idFromResponse -= response.values.Count;
			}
            // иначе создание новой игры
            else
            {
                idFromResponse = (int)(response.icons[response.userSelection]);
			}

            // On a restore, RESTORE_ICONS [4, 2, 6] with choice 2 and 2 shown values gives 4
            // picks; on a new game, icons [4, 2, 6] with userSelection 1 gives 2.
            SetPicksCounter( idFromResponse );

            var sceneBuilder = new SceneBuilder(Game, contentManager);
            var res = contentManager.Load<SceneResource>("bonus/round/present.object");
	        var res2 = contentManager.Load<SceneResource>("bonus/round/result.object");
	        for (var i = 0; i < CountScene; i++)
	        {
                // A round destroyed mid-build skips the rest, leaving fewer than three entries.
                if (IsDestroyed) continue;
		        var buttonItem = new RoundItem(sceneBuilder.BuildSceneObject<SceneObject>("root", res), "", "btn");
				
		        buttonItem.Index = i;
		        buttonItem.ItemSelected += ButtonOnTouchUp;
		        m_items.Add(buttonItem);
                buttonItem.Container.DrawOrder = 1000;
		        Shared.Utils.SetVisibility(buttonItem.Container, false);
		        Scene.AddChild(buttonItem.Container);

			    var itemScene = sceneBuilder.BuildSceneObject<SceneObject>("root", res2);
				// The first bitmap text in the result scene receives the level amount.
				var textItem = itemScene.FindByType<BitmapTextSceneObject>()[0];
			    Shared.Utils.SetVisibility(itemScene, false);
			    itemScene.DrawOrder = 1000;
			    Scene.AddChild(itemScene);
			    m_tuplesScene.Add(new Tuple<RoundItem, SceneObject, BitmapTextSceneObject>(buttonItem, itemScene, textItem));
            }

            m_random = new Random();
            Shared.Utils.FixTextScale(m_winText);

            // Unhooked in Dispose.
            Scene.GetFramePulse().FramePulsate += OnBeforeUpdateFrame;
        }
		
        private void ButtonOnTouchUp(object sender, TouchEventArgs touchEventArgs)
        {
            var b = sender as RoundItem;
			b.Container.FindById<SceneObject>("present_box").StateMachine.SendEvent(new ParamEvent<string>("default"));

            var position = b.ButtonWorldPosion;
            
            // Buttons too low are pulled up: with Height 768 and scene Y 100 the limit is 668, so
            // a button at Y 700 moves to 550.
            if (position.Y > Shared.Utils.CoordinateSystem.Height - Scene.GetTransformModel().Position.Y)
            {
                position.Y -= Scene.GetTransformModel().Position.Y * 1.5f;
            }

            positions_presents.Enqueue(new Tuple<int, Vector2D>(b.Index, position));

	        // On the last available pick, the cycle stops and all buttons become untouchable, so
	        // no further taps are queued.
	        if (m_picksAvailable - 1 == 0)
	        {
	            m_isNeedAddPresents = false;
                foreach (var item  in m_tuplesScene)
				    item.Item1.IsTouchable = false;
	        }

            OnRoundItemSelected(countSelections);
        }

        private TimeSpan m_timeStart;
        private int m_currentRunIndex;
        Random m_random;
	    private int m_delay;
	    private int m_countCircle;
		/// <summary>
		/// Each call waits until more than 1000 ms plus m_delay have passed since the last present,
		/// then animates the next button in turn. After the second full pass over the three
		/// buttons, it adds a 3000 ms pause, so the sequence is 0,1,2,0,1,2 about a second apart,
		/// then a wait of about four seconds.
		/// </summary>
		void OnBeforeUpdateFrame(float gameTime)
        {
            if (!m_isNeedAddPresents || !AllowShowPresents || IsDestroyed) return;

            if (m_needRememberTime)
            {
                m_needRememberTime = false;
                m_timeStart = m_game.TotalTime;
            }

            if (m_timeStart.TotalMilliseconds + 1000 + m_delay >= m_game.TotalTime.TotalMilliseconds) return;

            m_timeStart = m_game.TotalTime;
	        m_delay = 0;
	        // The index wraps before use, so it only ever indexes 0 to 2.
	        if (m_currentRunIndex == CountScene)
	        {
	            m_currentRunIndex = 0;
	            if (++m_countCircle == 2)
	            {
		            m_countCircle = 0;
		            m_delay = 3000;
	            }
	        }
            
            var itemScene = m_tuplesScene[m_currentRunIndex++].Item1.Container as SceneObject;
            var presentPlacaholder = itemScene.FindById<SceneObject>("present_box");

            
            // Next(0,6) returns 0 to 5, which selects states present_0 to present_5.
            var statePresent = 
                presentPlacaholder.StateMachine.FindStateById<AbstractState>("present_" + m_random.Next(0,6));
            
            // After the animation, the present returns to "default".
            EventUtils.SubscribeFireOnceEvent(
                a => statePresent.EnterAction.Done += a,
                a => statePresent.EnterAction.Done -= a,
                () =>
                {                       
                    presentPlacaholder.StateMachine.SendEvent(new ParamEvent<string>("default"));
                });

            presentPlacaholder.StateMachine.SendEvent(new ParamEvent<string>(statePresent.Id));
            

          	// Buttons start hidden, so each one appears when its first present plays.
          	Shared.Utils.SetVisibility(itemScene, true);
        }

		public override void Dispose()
		{
			// The frame hook is removed first so that the frame pulse stops calling into this
			// round before base disposal.
			Scene.GetFramePulse().FramePulsate -= OnBeforeUpdateFrame;
			base.Dispose();
		}
		public void SetSceneCentering(bool b)
        {
            // MiniGame40 sets this to true before Create.
            m_needCenterRound = b;
        }
    }
}
