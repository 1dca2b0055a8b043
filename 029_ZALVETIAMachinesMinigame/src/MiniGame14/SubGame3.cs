/*
 * Runs a pick bonus round with twelve drawer buttons over four packs, where each pack is a panther
 * with three items. Create loads the pack amounts, shuffles each pack's item order, builds the
 * scene and wires every button to raise ItemSelected. ShowResult maps a win value to its pack
 * through m_amounts, takes that pack's next item and queues a reveal animation. Reveals go through
 * activator sets, so only one set plays at a time. When the response carries all twelve values,
 * the round ends: the unopened buttons are darkened, the winning panther animates and its dress-up
 * video plays, then AnimationFinished fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Graphics.Effects;
using Evtero.Renderers;
using Evtero.Resource.Scene.V1;
using Evtero.Scene.V1;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Scene.V1.Widgets;
using Evtero.Scene.V2;
using Evtero.Utils;
using Evtero.Video;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using ReelsEngine.BaseGame.SlotBehavior.Actions;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Utils;
using Size = Evtero.Size;
using SoundManager = ZALVETIA.Machines.Sound.SoundManager;
using v2 = Evtero.Vector2D;

namespace ZALVETIA.Machines.Minigame.MiniGame14
{
	/// <summary>
	/// One instance serves one round. Create must run before Start, ShowResult and GetWinningPopup,
	/// and Destroy releases what they built.
	/// </summary>
	public class SubGame3 : MiniGame.ISubGame14
	{
		/// <summary>
		/// Root of the round's scene. Destroy sets it to null, and the final video action checks
		/// for that.
		/// </summary>
		private SceneObject m_scene;
		/// <summary>
		/// Looping idle panther video, later re-initialized with the winning pack's dress-up video.
		/// </summary>
		private VideoSceneObject m_pantherVideo;

		// Queue of used sets of activators.
		private readonly Queue<ActionActivator[]> m_activatorsSetQueue = new Queue<ActionActivator[]>(4);

		// Action running now.
		private ActionActivator[] m_currActivatorsSet;

		// Animation idle panthers.
		private List<ActionActivator> m_activators;

		// Animations.
		private Animation m_fly;
		private Animation m_fadein;
		private Animation m_highlight;
		private Animation m_icon;
		private Animation m_textFlying;

		public event Action<int> ItemSelected;

		public event Action AnimationFinished;

		public event Action<bool> ControlsEnabled;

		/// <summary>
		/// Win value of the last ShowResult, which GetWinningPopup uses to pick the panther to
		/// show.
		/// </summary>
		private int m_winResult;

		/// <summary>
		/// Set only for a restored round, kept until Start replays the opened buttons, then
		/// cleared.
		/// </summary>
		private BonusLevelResponse m_restoreResponse;

		private SoundManager m_soundManager;

		const string Path = "bonus/subgame3/round/";
		const string VideosPath = "bonus/subgame3/round/videos/";

		// blanks amounts
		private readonly int[] m_amounts = new int[4];

		// image num of items
		private readonly int[,] m_items = new int[4, 3];

		//items showed on each pack
		private readonly int[] m_foundItemsCount = new int[4];

		// buttons statements
		private readonly bool[] m_opened = new bool[12];

		/// <summary>
		/// Base draw order of a drawer box, doubled during its reveal. Button index 2 goes to
		/// 100*3*2 = 600 while animating and back to 300 afterwards.
		/// </summary>
		const int DrawerZ = 100;
		/// <summary>
		/// Places the panther video above every drawer, even the highest reveal order of 100*12*2 =
		/// 2400.
		/// </summary>
		const int PantherZ = 10000;

		const int BUTTONS_COUNT = 12;
		const int PANTHERS_COUNT = 4;
		const int ITEMS_COUNT = 3;

		private IContentManager m_contentManager;

		public SceneObject Scene { get { return m_scene; } }

		/// <summary>
		/// The first four pack values are the win amounts of packs 0 to 3. A restored round reads
		/// them from the RESTORE_ICONS list instead of values.
		/// </summary>
		public void Create(SlotsGame game, IContentManager cm, BonusLevelResponse response, MinigameStartParams startParams, SceneObject rootScene)
		{
			m_contentManager = cm;
			List<int> packValues;
			if (startParams.IsRestored)
			{
				packValues = response.GetAdditionalValueList<int>("RESTORE_ICONS");
				m_restoreResponse = response;
			}
			else
			{
				packValues = response.values;
			}

			// GetPack returns the first match, so if two packs share an amount the lower index
			// always wins.
			m_amounts[0] = (packValues[0]);
			m_amounts[1] = (packValues[1]);
			m_amounts[2] = (packValues[2]);
			m_amounts[3] = (packValues[3]);

			var random = new Random();

			// Each pack row starts as 0,1,2 and gets three random swaps, in which an index may
			// swap with itself. The row fixes the order in which that pack's items are revealed.
			for (int i = 0; i < PANTHERS_COUNT; i++)
			{
				for (int j = 0; j < ITEMS_COUNT; j++)
				{
					m_items[i, j] = j;
				}
				for (int j = 0; j < ITEMS_COUNT; j++)
				{
					int index1 = random.Next(ITEMS_COUNT);
					int index2 = random.Next(ITEMS_COUNT);

					int temp = m_items[i, index1];
					m_items[i, index1] = m_items[i, index2];
					m_items[i, index2] = temp;
				}
			}
			var scResource = cm.Load<SceneResource>(Path + "scene.object");
			var builder = new SceneBuilder();
			m_scene = builder.BuildScene(game, cm, scResource);

			m_soundManager = BaseSoundManager.Manager(game, StateType.WhenBonusLive,
				new PackageInfo("game14_common.zip", "bonus/round3"));

			// remove button plaseholder for grid
			var buttonPlaceholder = m_scene.FindById<SceneObject>("button.button");
			if (buttonPlaceholder != null)
			{
				buttonPlaceholder.Parent.RemoveChild(buttonPlaceholder);
				buttonPlaceholder.Dispose();
			}

			m_activators = new List<ActionActivator>();

			var maskSr = cm.Load<SceneResource>(Path + "masks/scene.object");

			const int amount = BUTTONS_COUNT;
			for (int i = 0; i < amount; i++)
			{
				var placeholder = m_scene.FindById<SceneObject>(string.Format("button{0}.placeholder", i + 1));
				// A fresh mask scene is built for every placeholder, so each of the twelve buttons
				// is a separate object.
				var mask = builder.BuildScene(game, cm, maskSr);
				placeholder.AddChild(mask);
				var button = mask.FindById<StackedButton>("button.button");
				// The renamed id lets ShowItemResult and ShowResult find this button by its
				// 1-based number.
				button.Id = (string.Format("button{0}.button", i + 1));

				// A per-iteration copy, so every handler reports its own 0-based index rather than
				// the loop's final value.
				int index = i;
				button.Up += (b, t1, t2) =>
				{
					// The button stops taking touches as soon as it is released, so one button
					// can't be picked twice.
					button.IsTouchable = false;
					ItemSelected(index);
				};
			}

			// Only the first animation of each tween file is used.
			m_fly = cm.Load<Animation[]>(Path + "fly.tween")[0];
			m_fadein = cm.Load<Animation[]>(Path + "fadein.tween")[0];
			m_highlight = cm.Load<Animation[]>(Path + "highlight.tween")[0];
			m_icon = cm.Load<Animation[]>(Path + "icon.tween")[0];
			m_textFlying = cm.Load<Animation[]>(Path + "text_fly.tween")[0];

			// The dressed panther, its full glow and the per-item panther sprites all start
			// hidden. The reveal animations show them later.
			for (int i = 0; i < PANTHERS_COUNT; i++)
			{
				m_scene.FindById<SceneObject>(string.Format("pantherdressed{0}.sprite", i + 1)).Visible = false;
				m_scene.FindById<SceneObject>(string.Format("light{0}.sprite", i + 1)).SetVisibility(false);
				for (int j = 0; j < ITEMS_COUNT; j++)
				{
					m_scene.FindById<SceneObject>(string.Format("panther{0}{1}.sprite", i + 1, j + 1)).Visible = false;
				}
			}

			// Only a fresh round shows the start screen. Controls stay disabled until its button
			// removes the overlay and re-enables them.
			if (!startParams.IsRestored)
			{
				var startScene = builder.BuildScene(game, cm, cm.Load<SceneResource>("bonus/subgame3/start/scene.object"));
				startScene.FindById("start.button").CastTo<AbstractButton>().Up +=
					(button, t1, t2) =>
					{
						startScene.Parent.RemoveChild(startScene);
						ControlsEnabled(true);
						m_soundManager.Play("start_button");
					};

				m_scene.AddChild(startScene);
				ControlsEnabled(false);
			}

			m_pantherVideo = new VideoSceneObject(game, cm);
			var pp = m_scene.FindById<SceneObject>("pinkpanther.placeholder");
			pp.DrawOrder = PantherZ;
			pp.AddChild(m_pantherVideo);
		}

		public void Start()
		{
			// The idle video DressUp_0 loops until ShowResult swaps in the winning pack's video.
			InitVideo(m_pantherVideo, Path + "videos/DressUp_0.bik", true);

			m_pantherVideo.VideoPlayer.Start();
			m_soundManager.Play("bg_music", true);

			if (m_restoreResponse != null)
			{
				var response = m_restoreResponse;

				// response.values[i] is a win value and response.icons[i] is the button it was
				// found under. The two lists are read in step.
				if (response.icons != null)
				{
					for (var i = 0; i < response.values.Count; ++i)
					{
						var responseValue = response.values[i];
						var buttonId = (int)response.icons[i];
						var pack = GetPack(responseValue);
						// PickItem advances the pack counters here too, so picks after a restore
						// continue from the right item.
						var itemId = PickItem(pack);

						m_opened[buttonId] = true;

						// No force flag is passed, so restored reveals are queued and play one
						// after another.
						ShowItemResult(buttonId, pack, itemId, responseValue);
					}
				}

				// Cleared so that a later Start does not replay the opened buttons again.
				m_restoreResponse = null;
			}
		}

		public string GetContentPath()
		{
			return Path;
		}

		/// <summary>
		/// Tears down the old player before loading the new file, then sizes the object to the
		/// video's frame size.
		/// </summary>
		void InitVideo(VideoSceneObject video, string anim, bool loop)
		{
			video.Deinitialize();

			video.VideoName = anim;
			video.VideoPlayer?.Dispose();
			video.Initialize();
			video.Size = new Size((int)video.VideoPlayer.VideoDescription.FrameWidth, (int)video.VideoPlayer.VideoDescription.FrameHeight);
			video.VideoPlayer.Loop = loop;
		}

		/// <summary>
		/// Linear search of the four amounts. With amounts {50,100,200,500}, a value of 200 gives
		/// pack 2, and a value not in the list gives -1.
		/// </summary>
		int GetPack(int value)
		{
			for (int i = 0; i < m_amounts.Length; i++)
			{
				if (m_amounts[i] == value) return i;
			}

			return -1;
		}

		/// <summary>
		/// Returns the pack's next item in its shuffled order and advances the counter. With row
		/// {2,0,1}, the first call returns 2 and the count becomes 1. A pack can supply at most
		/// three items.
		/// </summary>
		int PickItem(int pack)
		{
			var id = m_items[pack, m_foundItemsCount[pack]];

			++m_foundItemsCount[pack];

			return id;
		}

		/// <summary>
		/// Forced sets start at once and go into m_activators, where they are only stopped later.
		/// Other sets play one at a time: a set is queued while another runs or waits, and
		/// ToNextAction starts the next one.
		/// </summary>
		void AddActivatorsSet(ActionActivator[] activatorsSet, bool forceActivatorStart = false)
		{
			if (forceActivatorStart)
			{
				if (m_activators == null)
				{
					// m_activators is null after the final panther action has begun or after
					// Destroy.
					m_activators = new List<ActionActivator>(4);
				}

				foreach (var activator in activatorsSet)
				{
					m_activators.Add(activator);
					activator.Start();
				}

				return;
			}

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

		/// <summary>
		/// Called when a queued reveal finishes. It frees the slot and starts the oldest waiting
		/// set, if there is one.
		/// </summary>
		private void ToNextAction()
		{
			m_currActivatorsSet = null;

			if (m_activatorsSetQueue.Count > 0)
			{
				var activators = m_activatorsSetQueue.Dequeue();
				m_currActivatorsSet = activators;

				foreach (var activator in activators) { activator.Start(); }
			}
		}

		AbstractIntervalAction BuildAction(SceneObject targetScObj, Animation targetAnimation)
		{
			return Utils.BuildAction(targetScObj, targetAnimation, new ActionBuilder(), Scene.Game);
		}

		/// <summary>
		/// Builds and queues the full reveal of one button. selectionId is the 0-based button, pId
		/// the pack, iId the item in that pack, and win the amount shown as text.
		/// </summary>
		void ShowItemResult(int selectionId, int pId, int iId, int win, bool forceAnimationStart = false)
		{
			var scene = m_scene;
			var game = Scene.Game;
			var cm = m_contentManager;

			//comon
			v2 positionOffset = new v2();

			//drawer
			var box = scene.FindById<SceneObject>(string.Format("button{0}.placeholder", selectionId + 1));
			box.DrawOrder = DrawerZ * (selectionId + 1) * 2;
			var button = box.FindById<StackedButton>(string.Format("button{0}.button", selectionId + 1));
			// Disabling touch here also covers restored buttons, which were never pressed.
			button.IsTouchable = false;

			var colouredDrawer = new SpriteSceneObject(game, cm)
			{
				SpriteName = Path + string.Format("_i_shelf{0}.spr", pId + 1),
			};
			colouredDrawer.DrawOrder = box.DrawOrder + 1;

			var drawerPlchldr = box.FindById<SceneObject>("drawer.placeholder");
			var drawerVideo = new VideoSceneObject(game, cm)
			{
				VideoName = Path + "drawer.bik",
			};

			drawerVideo.Initialize();
			drawerVideo.VideoPlayer.Loop = false;

			// The drawer video is attached only once it starts, so the button stays in view until
			// then. Stopping the item sound first restarts it even if it is already playing.
			drawerVideo.VideoPlayer.Started += () =>
			{
				button.Visible = false;
				drawerPlchldr.AddChild(drawerVideo);
				m_soundManager.Stop("item");
				m_soundManager.Play("item");
			};

			var text = scene.FindById<BitmapTextSceneObject>(string.Format("center{0}.text", selectionId + 1));
			text.DrawOrder = box.DrawOrder + 2;
			AbstractIntervalAction textMovingAction = BuildAction(text, m_textFlying);
			textMovingAction.Beginning +=
				() =>
				{
					// The win amount is written with comma thousands separators, and the coloured
					// shelf appears at the same time.
					text.TextRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(win);
					button.AddChild(colouredDrawer);
				};

			//Item
			var item = new SpriteSceneObject(game, cm)
			{
				SpriteName = Path + string.Format("_i_icon{0}{1}.spr", pId + 1, iId + 1),
				RenderStates =
				{
					Effect = new Mask(scene.RenderSupport),
				}
			};
			// The item sprite is placed in the drawer's placeholder for this pack and item, and
			// the fly tween moves it out.
			var from = box.FindById<SceneObject>(string.Format("icon{0}{1}.placeholder", pId + 1, iId + 1));
			from.AddChild(item);

			//Item transitions
			var lightItem = new SpriteSceneObject(game, cm)
			{
				SpriteName = Path + string.Format("_i_lighticon{0}{1}.spr", pId + 1, iId + 1),
			};

			AbstractIntervalAction itemTransitionAction = BuildAction(lightItem, m_highlight);
			// A temporary glow is laid over the item's current position and disposed when its
			// highlight ends.
			itemTransitionAction.Beginning +=
				() =>
				{
					lightItem.TransformModel.Position = item.TransformModel.Position;
					from.AddChild(lightItem);
				};
			itemTransitionAction.Done +=
				() =>
				{
					from.RemoveChild(lightItem);
					lightItem.Dispose();
				};

			//Bright
			var brightPlaceholer = scene.FindById<SceneObject>(string.Format("bright{0}{1}.placeholder", pId + 1, iId + 1));
			var brightIcon = new SpriteSceneObject(game, cm)
			{
				SpriteName = Path + string.Format("_i_bright{0}{1}.spr", pId + 1, iId + 1),
			};
			// Loops the bright icon until flyToPanther.Done stops its activator.
			var iseq = new RepeatInterval(BuildAction(brightIcon, m_icon), 0);
			iseq.Beginning +=
				() =>
				{
					brightPlaceholer.AddChild(brightIcon);
				};

			var iconShowActivator = new ActionActivator(game.FramePulse, iseq);

			//From
			var pp = new SpriteSceneObject(game, cm)
			{
				SpriteName = Path + string.Format("_i_icon{0}{1}.spr", pId + 1, iId + 1),
			};
			var container = m_scene.FindById<SceneObject>("container");

			// The flying copy starts hidden at the source placeholder, with the highest draw order
			// so that it passes over everything.
			pp.TransformModel.Position = from.TransformModel.Position;
			pp.Visible = false;
			pp.DrawOrder = int.MaxValue;
			container.AddChild(pp);

			//Flying to display
			var moveInterval = new InterpolateIntervalAction<v2>().WithParameters(500, box.TransformModel.Position,
				brightPlaceholer.TransformModel.Position, v2.LinearInterpolation);
			var scaleInterval = new InterpolateIntervalAction<float>().WithParameters(500, 1, 0.5f, MathHelper.LinearInterpolation);
			moveInterval.ValueChange += v => pp.TransformModel.Position = v;
			// A square-root time curve makes the flight fast at first and slower at the end. At a
			// quarter of the time, the copy has covered half the distance.
			moveInterval.TimeFunction = p => (float)Math.Sqrt(p);
			// Shrinks from full size to half size during the flight.
			scaleInterval.ValueChange += v => pp.TransformModel.Scale = new v2(v, v);
			scaleInterval.TimeFunction = p => (float)Math.Sqrt(p);
			AbstractIntervalAction flyToPanther = new ParallelInterval(moveInterval, scaleInterval);
			flyToPanther.Done += () =>
			{
				iconShowActivator.Stop();
				container.RemoveChild(pp);
				pp.Dispose();
			};
			flyToPanther.Beginning += () =>
			{
				pp.SetVisibility(true);
				moveInterval.StartValue = positionOffset;
			};

			//Highlight
			var highlightItem = scene.FindById<SceneObject>(string.Format("panther{0}{1}.sprite", pId + 1, iId + 1));
			AbstractIntervalAction highlightItemAction = BuildAction(highlightItem, m_highlight);
			// Evaluated when the reveal is built, after PickItem has already counted this item. It
			// is true only for a pack's third find.
			var isHighlightAll = m_foundItemsCount[pId] == ITEMS_COUNT; // 3 items in one panther
			highlightItemAction.Beginning += () => highlightItem.Visible = true;
			highlightItemAction.Done +=
				() =>
				{
					highlightItem.Visible = false;
					if (isHighlightAll)
					{
						var highlightFullPanther = m_scene.FindById<SceneObject>(string.Format("light{0}.sprite", pId + 1));
						highlightFullPanther.SetVisibility(true);
						AbstractIntervalAction highlightFullAction = BuildAction(highlightFullPanther, m_highlight);
						// The full-panther glow repeats until pantherAction.Beginning or Destroy
						// stops m_activators.
						var activator = new ActionActivator(game.FramePulse, new RepeatInterval(highlightFullAction, 0));
						activator.Start();
						m_activators.Add(activator);
					}
				};

			//Panthers transitions
			var dress = new SpriteSceneObject(game, cm)
			{
				SpriteName = Path + string.Format("_i_panther{0}{1}.spr", pId + 1, iId + 1),
			};
			var dressPlaceholder = scene.FindById<SceneObject>(string.Format("panther{0}{1}.placeholder", pId + 1, iId + 1));
			AbstractIntervalAction appearanceDress = BuildAction(dress, m_fadein);
			appearanceDress.Beginning += () => dressPlaceholder.AddChild(dress);

			//puff filter
			var puffVideo1 = new VideoSceneObject(game, cm)
			{
				VideoName = Path + "puff.bik",
			};

			puffVideo1.Initialize();
			puffVideo1.VideoPlayer.Loop = false;
			puffVideo1.TextureRenderer.StretchMode = StretchMode.Uniform;
			// The puff plays at twice the bright placeholder's size, with its origin at the
			// placeholder's centre.
			var newSize = new Size(brightPlaceholer.Size.Width * 2, brightPlaceholer.Size.Height * 2);
			puffVideo1.TransformModel.Origin = new v2(brightPlaceholer.Size.Width / 2f, brightPlaceholer.Size.Height / 2f);

			puffVideo1.Initialize();
			puffVideo1.Size = newSize;
			puffVideo1.VideoPlayer.Started += () =>
			{
				brightPlaceholer.AddChild(puffVideo1);
			};

			var videoAction1 = new VideoAction(puffVideo1.VideoPlayer);
			videoAction1.Done +=
				() =>
				{
					puffVideo1.Visible = false;
					brightPlaceholer.RemoveChild(puffVideo1);
					puffVideo1.Dispose();
				};

			//puff panther
			var puffVideo2 = new VideoSceneObject(game, cm)
			{
				VideoName = Path + "puff.bik",
			};
			puffVideo2.Initialize();
			puffVideo2.VideoPlayer.Loop = false;
			puffVideo2.TransformModel.Origin = new v2(brightPlaceholer.Size.Width / 2f, brightPlaceholer.Size.Height / 2f);

			puffVideo2.Initialize();
			puffVideo2.VideoPlayer.Started += () =>
			{
				dressPlaceholder.AddChild(puffVideo2);
			};

			puffVideo2.VideoPlayer.Stopped += () =>
			{
				puffVideo2.Visible = false;
				dressPlaceholder.RemoveChild(puffVideo2);
				puffVideo2.Dispose();
			};
			var videoAction2 = new VideoAction(puffVideo2.VideoPlayer);
			videoAction2.Done +=
				() =>
				{
					puffVideo2.Visible = false;
					dressPlaceholder.RemoveChild(puffVideo2);
					puffVideo2.Dispose();
				};

			AbstractIntervalAction flyAction = BuildAction(item, m_fly);
			// Records where the item ended up, removes it, shows the button again and drops the
			// drawer video.
			flyAction.Done +=
				() =>
				{
					positionOffset.X = item.TransformModel.Position.X + box.TransformModel.Position.X;
					positionOffset.Y = item.TransformModel.Position.Y + box.TransformModel.Position.Y;
					item.RemoveFromParentAndDispose();
					button.Visible = true;
					drawerPlchldr.RemoveChild(drawerVideo);
					drawerVideo.Dispose();
				};

			// Order: item out of the drawer, item glow, flight to the display, panther item
			// highlight, then the puffs and dress fade-in together.
			var seq = new SequenceInterval(flyAction, itemTransitionAction, flyToPanther,
				highlightItemAction, new ParallelInterval(videoAction1, videoAction2, appearanceDress));
			seq.Done += () =>
			{
				// Returns the box to its resting draw order. Forced reveals were never queued, so
				// they do not advance the queue.
				box.DrawOrder = DrawerZ * (selectionId + 1);
				if (!forceAnimationStart)
				{
					ToNextAction();
				}
			};

			// The looping bright icon and the drawer video, text and main sequence start together
			// as one set.
			AddActivatorsSet(new[] { iconShowActivator, new ActionActivator(game.FramePulse, new ParallelInterval(new VideoAction(drawerVideo.VideoPlayer), textMovingAction, seq)) }, forceAnimationStart);
		}

		/// <summary>
		/// When response.icons holds all twelve values, this pick ends the round and every button's
		/// value is known. Otherwise only response.amount is used for the chosen button.
		/// </summary>
		public void ShowResult(BonusLevelResponse response, int localSelection)
		{
			var selection = response.userSelection;
			var values = response.icons;
			var buttonsToDarken = new List<SceneObject>();

			m_opened[selection] = true;

			var forceResult = values.Count == BUTTONS_COUNT;
			var buttonResult = forceResult ? (int)values[selection] : (int)response.amount;
			m_winResult = buttonResult;
			var pack = GetPack(buttonResult);
			var item = PickItem(pack);
			ShowItemResult(selection, pack, item, buttonResult);

			// Picks before the last one only queue their own reveal.
			if (!forceResult)
			{
				return;
			}

			var scene = m_scene;
			var game = Scene.Game;
			var cm = m_contentManager;
			var pantherVideo = m_pantherVideo;
			var objectsToShow = new List<SceneObject>(6);

			//show rest buttons
			for (var i = 0; i < BUTTONS_COUNT; i++)
			{
				if (m_opened[i] == false)
				{
					var btn = scene.FindById<SceneObject>(string.Format("button{0}.button", i + 1));
					buttonsToDarken.Add(btn);
					buttonResult = (int)values[i];
					var btnPack = GetPack(buttonResult);
					item = PickItem(btnPack);
					var iconOfBtn = new SpriteSceneObject(game, cm)
					{
						SpriteName = Path + string.Format("_i_dark{0}{1}.spr", btnPack + 1, item + 1),
						Visible = false
					};
					objectsToShow.Add(iconOfBtn);
					scene.FindById<SceneObject>(string.Format("dark{0}.placeholder", i + 1)).AddChild(iconOfBtn);
				}
			}

			//Panthers transitions
			var panther = m_scene.FindById<SceneObject>(string.Format("pantherdressed{0}.sprite", pack + 1));
			// Raised so the dressed panther draws above the drawers, just under the panther video.
			panther.DrawOrder = 9999; //need to increase draw order of dressed panther
			var pantherAnimation = cm.Load<Animation[]>(Path + "bonus_mannequin.tween")[0];
			var pantherAction = BuildAction(panther, pantherAnimation);
			// Stops the looping glows and idle activators before the winning panther animates.
			pantherAction.Beginning += () =>
			{
				if (m_activators != null)
				{
					foreach (var activator in m_activators) { activator.Stop(); }
					m_activators = null;
				}
			};
			pantherAction.Done += () => panther.Visible = true;

			//Animation darkButtons
			var darkBtnAnimation = cm.Load<Animation[]>(Path + "mg3_brightness.tween")[0];
			// One brightness action is built for each unopened button, and they all run in
			// parallel.
			var darkBtnsActionList = buttonsToDarken.Select(btn => BuildAction(btn, darkBtnAnimation)).ToList();

			var pantherHighlight = new EmptyIntervalAction();
			pantherHighlight.Beginning += () => { foreach (var btn in objectsToShow) { btn.Visible = true; } };

			var seq1 = new ParallelInterval(new ParallelInterval(darkBtnsActionList), pantherHighlight);

			var panthId = pack + 1;
			var tornadoSound = m_soundManager.LoadSound("tornado");
			var pantherSound = m_soundManager.LoadSound("DressUp_" + panthId);
			// The tornado sound plays first and the pack's dress-up sound follows it.
			tornadoSound.OnPlayingFinished += pantherSound.Play;

			// Built when reached, so the video is swapped in only after the earlier steps. If the
			// round was destroyed, it yields an empty action.
			var seq2 = new LazyAction(() =>
			{
				if (m_scene == null)
				{
					return new EmptyIntervalAction();
				}
				InitVideo(pantherVideo, VideosPath + $"DressUp_{pack + 1}.bik", false);
				pantherVideo.VideoPlayer.Started += tornadoSound.Play;

				return new VideoAction(pantherVideo.VideoPlayer);
			});

			seq2.Done += () => AnimationFinished();
			// The panther tween runs three times, then the buttons darken and icons show, then the
			// video plays. This set queues behind the final pick's own reveal.
			var resultSeq = new SequenceInterval(new RepeatInterval(pantherAction, 3), seq1, seq2);

			AddActivatorsSet(new[] { new ActionActivator(game.FramePulse, resultSeq) }, false);
		}

		/// <summary>
		/// Keeps only the panther of the last win's pack. A pack index of 1 gives panther 2, so
		/// panthers 1, 3 and 4 are hidden.
		/// </summary>
		public SceneObject GetWinningPopup()
		{
			var game = Scene.Game;
			var cm = m_contentManager;
			var winPopup = new SceneBuilder().BuildScene(game, cm, cm.Load<SceneResource>("bonus/subgame3/win/scene.object"));

			int pack = GetPack(m_winResult) + 1;

			for (int i = 1; i <= PANTHERS_COUNT; i++)
			{
				if (i != pack)
				{
					winPopup.FindById<SceneObject>(string.Format("panther{0}.sprite", i)).Visible = false;
				}
			}
			m_soundManager.Stop("bg_music");
			m_soundManager.Play("general_win", true);
			return winPopup;
		}

		/// <summary>
		/// This round has no start video.
		/// </summary>
		public VideoSceneObject GetStartVideo()
		{
			return null;
		}

		public double GetWinningPopupDelay()
		{
			return 1000;
		}

		/// <summary>
		/// Stops the queued, idle and current activators before disposing the sound manager, the
		/// scene and the panther video.
		/// </summary>
		public void Destroy()
		{
			foreach (var activatorsSet in m_activatorsSetQueue)
			{
				foreach (var activator in activatorsSet) { activator.Stop(); }
			}

			m_activatorsSetQueue.Clear();

			if (m_activators != null)
			{
				foreach (var activator in m_activators) { activator.Stop(); }
				m_activators = null;
			}
			if (m_currActivatorsSet != null)
			{
				foreach (var activator in m_currActivatorsSet) { activator.Stop(); }
				m_currActivatorsSet = null;
			}
			if (m_soundManager != null)
			{
				m_soundManager.Dispose();
				m_soundManager = null;
			}
			m_scene.Dispose();
			m_scene = null;
			if (m_pantherVideo != null)
			{
				m_pantherVideo.Dispose();
				m_pantherVideo = null;
			}
		}
	}
}
