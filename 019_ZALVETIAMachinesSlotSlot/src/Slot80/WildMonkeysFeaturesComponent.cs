/*
 * Loads the features scene from resources during Load and attaches it to the game scene through a
 * bridge node during Initialize, so Load must run before Initialize.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;
using Evtero.Components;
using Evtero.Scene.V2ToV3Migration;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Evtero;

// ReSharper disable once CheckNamespace
namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
    class WildMonkeysFeaturesComponent : SlotComponent
    {
        private AbstractNode _scene;
        private GameComponent _gameScene;

        public override void Load(LoadContext context)
        {
            _gameScene = context.GameScene;
            _scene = context.ResourceFactory.Load<AbstractNode>(WildMonkeysConstants.FEATURES_SCENE_NAME) ;          
        }
        
        public override void Initialize()
        {
            // A new bridge node is created on each call, so a second Initialize call attaches the
            // scene a second time.
            _gameScene.AddChild(new Evtero.Scene.V2ToV3Migration.SceneObject2Node(_gameScene.Game, _scene));
        }        
    }
}
