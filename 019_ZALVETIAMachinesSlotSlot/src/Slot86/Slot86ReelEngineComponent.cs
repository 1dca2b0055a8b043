/*
 * Sets up the reel engine for this machine. When the game scene loads, it builds two extra icon
 * layers, one under long_icons_holder and one under anim_long_icons_holder. Both layers are placed
 * at the slot_start position found under icons_holder and sorted with Slot86Helper.IconsComparer.
 * Initialize gives the environment's regular and animated icon layers the same comparer, so all
 * four layers order icons alike. CreatEngine passes all four layers into the Slot86ReelEngine. The
 * long layers are assigned only in OnGameSceneLoaded, so if CreatEngine runs first they are passed
 * as null.
 */
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using Evtero.Components;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot86
{
    class Slot86ReelEngineComponent : ReelEngineComponent<Slot86ReelEngine>
    {
        private IconsSceneObject _longIconSceneObject;
        private IconsSceneObject _longAnimIconSceneObject;

        public Slot86ReelEngineComponent() : base(false)
        {
        }

        public override void OnGameSceneLoaded(GameComponent scene)
        {
            base.OnGameSceneLoaded(scene);
            SceneObject iconHolder = scene.BfSearch<SceneObject>("icons_holder");
            SceneObject longIconHolder = scene.BfSearch<SceneObject>("long_icons_holder");
            SceneObject longAnimIconHolder = scene.BfSearch<SceneObject>("anim_long_icons_holder");

            // slot_start holds the origin of the regular icons, and copying its position makes the
            // long icon layers draw from the same origin.
            var shiftTransform = iconHolder.BfSearch<SceneObject>("slot_start").TransformModel;

            _longIconSceneObject = new IconsSceneObject(Game);
            _longIconSceneObject.TransformModel.Position = shiftTransform.Position;
            _longIconSceneObject.IconDrawOrderComparer = Slot86Helper.IconsComparer;            
            longIconHolder.AddChild(_longIconSceneObject);

            _longAnimIconSceneObject = new IconsSceneObject(Game);
            _longAnimIconSceneObject.TransformModel.Position = shiftTransform.Position;
            _longAnimIconSceneObject.IconDrawOrderComparer = Slot86Helper.IconsComparer;
            longAnimIconHolder.AddChild(_longAnimIconSceneObject);
        }

        public override void Initialize()
        {
            this.MachineEnvironment.IconRenderObject.IconDrawOrderComparer = Slot86Helper.IconsComparer;
            this.MachineEnvironment.AnimIconRenderObject.IconDrawOrderComparer = Slot86Helper.IconsComparer;
        }

        public override ReelEngine CreatEngine()
        {
            return new Slot86ReelEngine(this.Game, this.MachineEnvironment.IconRenderObject,
                this.MachineEnvironment.AnimIconRenderObject,
                _longIconSceneObject, _longAnimIconSceneObject,
                this.MachineEnvironment.IconModel, this.MachineEnvironment.ReelConfig, this.MachineEnvironment.IconEnumerator, 
                true
                );
        }
    }
}
