/*
 * Shared holder for the services a reels game is wired from. Game and ResponseConverter are fixed
 * by the constructor. Every other member is a public field that stays null until it is set after
 * construction. Consumers read these fields when they are built: SlotBehaviorFactory, for example,
 * reads the action plan builder and both sound models once in its own constructor, so it does not
 * see later reassignments.
 */
using System.Collections.Generic;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.SlotBehavior;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace ReelsEngine.BaseGame
{
    public class GameEnvironment
    {
        public IIconEnumerator IconEnumerator;

        public IReelsConfig ReelConfig;
      
        public IReelsIconsObject IconRenderObject;
        public IReelsIconsObject AnimIconRenderObject;

        public IIconModel IconModel;

        public IReelsLinesObject LineRenderObject;

        public ILineModel LineModel;

        public string AnimationName;

        public IList<IReelAnimationActivator> AnticipatorActivator;
        public IReelAnimationActivator WildActivator;

        public IReelSoundModel RegularSpinSoundModel;
        public IReelSoundModel FreeSpinSoundModel;

        public SlotBehaviorDescriptionProvider BehaviorDescriptionProvider;
        public IReelAnimationActivator FeatureActivator;
        
        public Evtero.Game Game { get; private set; }
        public ResponseConverter ResponseConverter { get; private set; }

        public ReelEngine ReelEngine;
        public BaseGameLogic GameLogic;
        public AbstractActionPlanBuilder AbstractActionPlanBuilder;
        public AbstractGameStateMachine AbstractGameStateMachine;


        /// <summary>
        /// The as cast returns null instead of throwing when the builder is unset or is not a T. A
        /// builder of an unrelated subtype therefore yields null here.
        /// </summary>
        public T GetActionPlanBuilder<T>() where T : AbstractActionPlanBuilder
        {
            return AbstractActionPlanBuilder as T;
        }

        public T GetGameStateMachine<T>() where T : AbstractGameStateMachine
        {
            return AbstractGameStateMachine as T;
        }

        public GameEnvironment(Evtero.Game game, ResponseConverter respConverter)
        {
            Game = game;
            ResponseConverter = respConverter;
        }
    }
}
