/*
 * Carries out a mini-game's fluent commands on Evtero scenes. Aliases go through the definers
 * (ScenesDefiner, StatesDefiner and the rest), and this class then loads scenes, switches object
 * states, sets text, plays sounds and wires choice buttons. A choice click calls the registered
 * choice handler and then SendRequest, whose reply goes to the registered response handler.
 * Restore swaps SendRequest for a replayer of stored replies and auto-clicks the stored
 * selections. Methods that return IOnDoneInvoker let callers chain work after animations or sounds
 * finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.Common;
using ZALVETIA.Machines.Minigame.Fluent.Core;
using ZALVETIA.Machines.Minigame.Fluent.Core.Data;
using ZALVETIA.Machines.Minigame.Fluent.Core.Definition;
using ZALVETIA.Machines.Minigame.Fluent.Core.Engine;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using Slots.Common;
using Evtero;
using Evtero.Audio;
using Evtero.AudioPlayers;
using Evtero.Components;
using Evtero.Content;
using Evtero.Events;
using Evtero.Ext.Utils;
using Evtero.Fsm;
using ReelsEngine.V2ToV3Migration;
using Evtero.Resource.Scene.V2;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using Evtero.Scene.V2.Widgets;

namespace ZALVETIA.Machines.Minigame.Fluent
{
	/// <summary>
	/// Runs a fluent mini-game on Evtero scenes. There is at most one current scene under the
	/// given root, and preloaded scenes and cached sounds are keyed by their resolved alias.
	/// </summary>
	public class EvteroEngine : BaseFluentEngine, IFluentEngine, IDisposable
    {
        private readonly SlotsGame game;
        private readonly IContentManager contentManager;
        private readonly ISoundManager soundManager;
        private readonly SceneBuilder builder;
        private readonly GameComponent rootScene;
        /// <summary>
        /// Scenes built ahead by Preload. ChangeScene takes an entry out when it switches to that
        /// scene, so what remains here has not been shown yet.
        /// </summary>
        private readonly Dictionary<string, SceneObject> preloadedSceneObjects = new Dictionary<string, SceneObject>();        
        private readonly Dictionary<string,Sound.Sound> sounds = new Dictionary<string, Sound.Sound>();

        /// <summary>
        /// Index of the button to auto-click while restoring. The replaying SendRequest keeps it
        /// one reply ahead of the replies already consumed.
        /// </summary>
        private int restoredChoiceIndex; 

        public bool IsInRestore { get; private set; }

        public EvteroEngine(IFluentMiniGame miniGame, SlotsGame game, GameComponent rootScene, IContentManager contentManager, ISoundManager soundManager) : 
                                          base(miniGame) 
        {

            this.game = game;
            this.contentManager = contentManager;
            this.soundManager = soundManager;

            this.rootScene = rootScene;

            builder = new SceneBuilder(game, contentManager);
            OnFinish += (x) => { StopSounds(); };

            miniGame.DefineBehaviour(this);
        }

        public override void Restore(IEnumerable<ServerResponse> responses)
        {
            var storedResponses = responses.ToArray();
            base.Restore(storedResponses); 
        
            IsInRestore = true;

            var sender = SendRequest;
            var currentResponseIndex = -1;

            // At least one response is required; with an empty sequence this index throws.
            restoredChoiceIndex = storedResponses[0].LocalSelection;
            // Each call ignores the clicked index, delivers the next stored reply and arms the
            // following selection. Example with selections 2 then 0: the first auto-click hits
            // button 2, gets reply 0 and arms index 0. The second click hits button 0, which is
            // the last reply, so the real sender is put back and IsInRestore cleared before reply
            // 1 is delivered. Any request the handler then makes goes out normally.
            SendRequest = (i, action) =>
            {
                if (++currentResponseIndex < storedResponses.Length)
                {
                    if (currentResponseIndex == storedResponses.Length - 1)
                    {
                        SendRequest = sender;
                        IsInRestore = false;
                    }
                    if (currentResponseIndex + 1 < storedResponses.Length)
                    {
                        restoredChoiceIndex = storedResponses[currentResponseIndex + 1].LocalSelection;
                    }
                    action(storedResponses[currentResponseIndex]);
                }
            };
            
            Start();
        }

        public Action<int, Action<ServerResponse>> SendRequest { get; set; }

        /// <summary>
        /// Builds and initializes the scene ahead of time under its resolved name; preloading the
        /// same scene twice throws from Dictionary.Add.
        /// </summary>
        public void Preload(string sceneName)
        {
        
            var s = ScenesDefiner.Eval(sceneName);
            var res = contentManager.Load<SceneResource>(s);

            var scene = builder.BuildSceneObject<Evtero.Scene.V2.SceneObject>("root", res);
            scene.Initialize();

            preloadedSceneObjects.Add(s,scene);

        }

        public GameComponent CurrentScene { get; private set; }

        public void ActivateSingleChoice(string name)
        {            
            // Every button in the scene is made untouchable first, so only the named group can be
            // clicked.
            foreach (var button in CurrentScene.FindByType<Button>())
	        {
                button.IsTouchable = false;
	        }

            var buttons = GetSceneObjects<Button>(name);
            // These ids become the strings reported in Choice, and the position in this array is
            // the index passed to SendRequest.
            var ids = buttons.Select(x => x.Id.ToString()).ToArray();

            for (var index = 0; index < buttons.Length; index++)
            {
                // Copied so each click handler captures its own index rather than the shared loop
                // variable.
                var tempIndex = index;
                var currentButton = buttons[index];

                currentButton.IsTouchable = true;
                currentButton.StateMachine.SendEvent(new ParamEvent<string>("up"));

                currentButton.Clicked += () =>
                {
                    foreach (var button in buttons)
                    {
                        button.IsTouchable = false;
                    }

                    if (ChoiceHandlers.ContainsKey(name))
                    {
                        var handler = ChoiceHandlers[name];
                        // Except drops every id equal to the chosen one and also removes repeats
                        // among the others.
                        handler(
                            new Choice
                            {
                                ChoosenItem = ids[tempIndex],
                                ChoosenItemIndex = tempIndex,
                                OtherItems = ids.Except(new[] { ids[tempIndex] }).ToArray()
                            });
                    }

                    if (ResponceHandlers.ContainsKey(name))
                    {
                        var handler = ResponceHandlers[name];
                        SendRequest(tempIndex, handler);
                    }

                };
            }

            if (IsInRestore)
            {
                // During restore the stored selection is clicked in code, which runs the same
                // handler and so calls the replaying SendRequest.
                buttons[restoredChoiceIndex].DoClick();
            }
        }

	    public void Dispose()
        {
            StopSounds();
            rootScene.RemoveChild(CurrentScene);
            CurrentScene.Deinitialize();
            CurrentScene.Dispose();
            foreach (var preloaded in preloadedSceneObjects.Values)
            {
                preloaded.Deinitialize();
                preloaded.Dispose();
            }
            preloadedSceneObjects.Clear();
        }

        /// <summary>
        /// Disposes the current scene, then uses the preloaded copy if one exists, removing it so
        /// Dispose won't release it a second time; otherwise the scene is loaded and built. The new
        /// scene is centered, adjusted for the slot coordinate system and added under the root.
        /// </summary>
        public void ChangeScene(string sceneName)
        {
            if (CurrentScene != null)
            {
                rootScene.RemoveChild(CurrentScene);
                CurrentScene.Deinitialize();
                CurrentScene.Dispose();
            }

            var s = ScenesDefiner.Eval(sceneName);

            if (preloadedSceneObjects.ContainsKey(s))
            {
                CurrentScene = preloadedSceneObjects[s];
                preloadedSceneObjects.Remove(s);
            }
            else
            {
                var res = contentManager.Load<SceneResource>(s);
                CurrentScene = builder.BuildSceneObject<Evtero.Scene.V2.SceneObject>("root", res);
                CurrentScene.Initialize();
            }

            Utils.CenterScene(CurrentScene, game);
            Utils.FixSlotCoordinateSystemPosition(CurrentScene);
            rootScene.AddChild(CurrentScene);
           
        }

        public void AddToCurrentScene(string sceneObject)
        {
           CurrentScene.AddChild(BuildSceneObject(sceneObject));
        }

        /// <summary>
        /// The returned invoker fires once every matched object has finished entering its state. A
        /// single state applies to all objects; otherwise states pair with objects by position and
        /// the counts must match. Example with three objects and the states open, empty, close: the
        /// empty one counts as done at once, and each Done adds one until 3 triggers Invoke.
        /// </summary>
        public IOnDoneInvoker ChangeState(string name, params string[] states)
        {
            var sceneObjects = GetSceneObjects<Evtero.Scene.V2.SceneObject>(name);

            var hasOneState = states.Length == 1;
            if (!hasOneState && sceneObjects.Count() != states.Count())
            {
                throw new ArgumentException("Founded SceneObjects and States arrays have a different number of elements");
            }

            var invoker = new Invoker();
		    var count = sceneObjects.Length;
            var completed = 0;
            var index = 0;

            foreach (var so in sceneObjects)
            {
               var state = hasOneState ? states[0] : states[index++];
               if (string.IsNullOrEmpty(state))
               {
		          if(++completed == count) invoker.Invoke();
                  continue;
               }
               state = StatesDefiner.Eval(state);

               var abstractState = so.GetStateMachine().FindStateById<AbstractState>(state); 

               // Subscribed before the event is sent, so a state that finishes during SendEvent is
               // still counted.
               abstractState.EnterAction.Done += () =>
               {
		          if(++completed == count) invoker.Invoke();
               };

               so.GetStateMachine().SendEvent(new ParamEvent<string>(state));
            }
            return invoker;
        }

        /// <summary>
        /// Text is set on the object itself when it is bitmap text and on every bitmap-text object
        /// beneath it. The change happens at once, so the returned invoker is already done.
        /// </summary>
        public IOnDoneInvoker ChangeText(string name, params string[] text)
        {
            var sceneObjects = GetSceneObjects<Evtero.Scene.V2.SceneObject>(name);

            var hasOneText = text.Length == 1;
            if (!hasOneText && sceneObjects.Count() != text.Count())
            {
                throw new ArgumentException("Founded SceneObjects and Text arrays have a different number of elements");
            }
             var index = 0;
             foreach (var so in sceneObjects)
             {
                var txt = hasOneText ? text[0] : text[index++];

                var textSceneObject = so as BitmapTextSceneObject;
                if (textSceneObject != null) //for scene object itself
                {
                    textSceneObject.TextRenderer.Text = txt;
                }

                foreach (var childBitmapText in so.FindByType<BitmapTextSceneObject>())
                {
                    childBitmapText.TextRenderer.Text = txt;
                }
             }
            return new EvteroOnDoneInvoker();
        }

        /// <summary>
        /// Sounds are cached by resolved name, and a cached sound is only replayed, so loop takes
        /// effect only when a sound is first created. An empty name plays nothing and returns a
        /// finished invoker.
        /// </summary>
        public IOnDoneInvoker PlaySound(string name, bool loop = false)
        {
            lock (sounds)
            {
                if (string.IsNullOrEmpty(name))
                {
                    return new EvteroOnDoneInvoker();
                }

                var s = SoundsDefiner.Eval(name);

                if (sounds.ContainsKey(s))
                {
                    sounds[s].Play();
                    return new EvteroOnDoneInvoker(sounds[s]);
                }
                else
                {
                    var resource = contentManager.Load<SoundResource>(s);
                    var soundPlayer = new SoundPlayer(game.AudioSupport, game.Platform.GameThreadEnvironment) { SoundResource = resource };
                    var sound = new Sound.Sound(resource, soundPlayer);
                    sounds.Add(s, sound);

                    // Created before Play so that the finish event isn't missed.
                    var sc = new EvteroOnDoneInvoker(sound);
                    sound.Looped = loop;
                    sound.Play();

                    return sc;
                }
            }
           
        }

        /// <summary>
        /// Stops a cached sound but keeps it in the cache; unknown names are ignored.
        /// </summary>
        public void StopSound(string name)
        {
            var s = SoundsDefiner.Eval(name);
            if (!sounds.ContainsKey(s)) return;
            sounds[s].Stop();
        }

        /// <summary>
        /// Also runs on OnFinish; once the cache is cleared, the next PlaySound reloads the
        /// resource.
        /// </summary>
        public void StopSounds()
        {
            foreach (var sound in sounds)
            {
                sound.Value.Dispose();
            }
            sounds.Clear();
        }

        /// <summary>
        /// The object alias gives the id, and the first area the alias was defined on is resolved
        /// as a scene alias to name the resource. The maximum DrawOrder places the object last in
        /// drawing order, and the "default" event is sent after it is initialized.
        /// </summary>
        private GameComponent BuildSceneObject(string sceneObject)
        {
            var s = SceneObjectsDefiner.Eval(sceneObject);

            var area = SceneObjectsDefiner.AreasFor(sceneObject).First();
            var ro = ScenesDefiner.Eval(area);

            var res = contentManager.Load<SceneResource>(ro);
            var so = (GameComponent)builder.BuildSceneObject<Evtero.Scene.V2.SceneObject>(s, res);
            so.DrawOrder = int.MaxValue;
            so.Initialize();

            so.GetStateMachine().SendEvent(new ParamEvent<string>("default"));

            return so;
        }

        /// <summary>
        /// Searches under root, or under CurrentScene when no root is given. The name is tried as a
        /// choice alias and then as a scene-object alias. The id is formatted with 0, 1, 2 and so
        /// on until a lookup matches the lookup of the unformatted id. For "btn{0}" with btn0 to
        /// btn2 present, the plain lookup is null, so the loop collects three objects and stops at
        /// btn3. A plain id yields that one object, or none if it is absent.
        /// </summary>
        private T[] GetSceneObjects<T>(string name,T root=null) where T : Evtero.Scene.V2.SceneObject
        {
            var currentRoot = (GameComponent)root ?? CurrentScene;
            var choice = ChoicesDefiner.Eval(name);
            if (choice == name)
            {
                choice = SceneObjectsDefiner.Eval(name);
            }
        
            var soList=new List<T>();
            var buttonPrev = currentRoot.FindById<T>(choice);
            
            T button = null;
            var i = 0;
            do
            {
                var current = string.Format(choice, i);

                button = currentRoot.FindById<T>(current);
                if (button != null) soList.Add(button);
                i++;
            }
            while (buttonPrev != button);
           
            return soList.ToArray();
        }
    }
}
