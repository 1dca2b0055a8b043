/*
 * Builds standalone round items from a scene resource, one item per call. Create loads the scene
 * resource on its first call and makes a new SceneBuilder on every call. CreateItem then builds
 * the whole scene, detaches the requested item, initializes it and sends it a random default
 * state. Create must run before CreateItem, because CreateItem uses the builder and resource that
 * Create sets. Restore and StartSelectedAnimation do nothing here.
 */
using Evtero.Content;
using Evtero.Resource.Scene.V2;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using Evtero.Xml;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using ZALVETIA.Machines.Sound;
using ZALVETIA.Machines.Minigame;
using ReelsEngine.V2ToV3Migration;
using Evtero.Ext;
using Evtero.Components;
using Evtero.Events;

namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    public class DynamicRound : Round
    {
        private SceneResource m_sceneResource;
        private SceneBuilder m_roundBuilder;

        /// <summary>
        /// Uses the Default reader type, so the config yields no type-specific data objects.
        /// </summary>
        public DynamicRound(SlotsGame game, string path, XmlNode config)
            : base(game, path, config, 1, ConfigReaderType.Default)
        {
        }

        public int CountSelection { get; set; }

        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
        }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, MinigameStartParams startParams)
        {
            // The resource and sound manager are set only on the first call. Later calls keep the
            // first sound manager but still replace the builder.
            if (m_sceneResource == null)
            {
                m_sceneResource = contentManager.Load<SceneResource>(m_roundResourcePath);
                SoundManager = soundManager;
            }

            m_roundBuilder = new SceneBuilder(Game, contentManager);
        }

        internal RoundItem CreateItem(string itemId)
        {
            // Every call rebuilds the full scene from its root and replaces m_scene, so each item
            // comes from a fresh copy of the scene.
            m_scene = m_roundBuilder.BuildSceneObject<SceneObject>("root", m_sceneResource);

            var itemRoundObject = Scene.FindById<GameComponent>(itemId);
            // The item is removed from its parent before Initialize, so it is initialized on its
            // own.
            itemRoundObject.GetParent().RemoveChild(itemRoundObject, Evtero.Components.ComponentRemoveMode.Remove);
            itemRoundObject.Initialize();

            // Next's upper bound is exclusive, so three default states give an index from 0 to 2.
            var randomRoundStateIndex = StaticRandom.Instance.Next(0, m_configReader.DefaultStates.Count);
            itemRoundObject.GetStateMachine().SendEvent(new ParamEvent<string>(m_configReader.DefaultStates[randomRoundStateIndex].StateKey));

            return new RoundItem(itemRoundObject, m_configReader.PrizeTextPattern, "btn");
        }
    }
}
