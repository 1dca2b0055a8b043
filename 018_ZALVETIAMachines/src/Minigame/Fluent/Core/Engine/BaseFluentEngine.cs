using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Minigame.Fluent.Core.Data;
using ZALVETIA.Machines.Minigame.Fluent.Core.Definition;

namespace ZALVETIA.Machines.Minigame.Fluent.Core.Engine
{
    /// <summary>
    /// What every fluent engine shares: the mini game's definitions (read once, when the engine is
    /// made), the handlers it registers for its choices and their answers, and its start, restore
    /// and finish events. The engine that draws the game does the rest.
    /// </summary>
    public abstract class BaseFluentEngine
    {
        protected BaseFluentEngine(IFluentMiniGame miniGame)
        {
            if (miniGame == null)
            {
                throw new ArgumentNullException("miniGame");
            }
            SoundsDefiner = new Definer();
            ScenesDefiner = new Definer();
            SceneObjectsDefiner = new OnAreasDefiner();
            ChoicesDefiner = new OnAreasDefiner();
            StatesDefiner = new OnAreasDefiner();
            miniGame.DefineSounds(SoundsDefiner);
            miniGame.DefineScenes(ScenesDefiner);
            miniGame.DefineSceneObjects(SceneObjectsDefiner);
            miniGame.DefineChoices(ChoicesDefiner);
            miniGame.DefineStates(StatesDefiner);
        }

        public event Action OnStart;

        public event Action<FinishResult> OnFinish;

        public event Action<IEnumerable<ServerResponse>> OnRestore;

        protected Definer SoundsDefiner { get; private set; }

        protected Definer ScenesDefiner { get; private set; }

        protected OnAreasDefiner SceneObjectsDefiner { get; private set; }

        protected OnAreasDefiner ChoicesDefiner { get; private set; }

        protected OnAreasDefiner StatesDefiner { get; private set; }

        /// <summary>What runs when a choice is made, by the choice's name.</summary>
        protected Dictionary<string, Action<Choice>> ChoiceHandlers { get; } = new Dictionary<string, Action<Choice>>();

        /// <summary>What runs when the server answers a choice, by the choice's name.</summary>
        protected Dictionary<string, Action<ServerResponse>> ResponceHandlers { get; } = new Dictionary<string, Action<ServerResponse>>();

        public void OnChoice(string choiceName, Action<Choice> action)
        {
            ChoiceHandlers[choiceName] = action;
        }

        public void OnResponseFor(string choiceName, Action<ServerResponse> action)
        {
            ResponceHandlers[choiceName] = action;
        }

        public virtual void Start()
        {
            OnStart?.Invoke();
        }

        public virtual void Restore(IEnumerable<ServerResponse> responses)
        {
            OnRestore?.Invoke(responses);
        }

        public virtual void Finish(FinishResult finishResult)
        {
            OnFinish?.Invoke(finishResult);
        }
    }
}
