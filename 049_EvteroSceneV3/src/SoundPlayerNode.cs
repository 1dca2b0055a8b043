/*
 * Wraps an AbstractPlayer as a scene node, exposing Loop, Volume and Category as properties and
 * Play and Stop as callable methods. Each Update adds a MonitorFramePulse, built from the game's
 * EndFramePulse, to Game.PulserPass. It also pushes the node's world volume to the player. The
 * pulse's PausePulsate and ResumePulsate events pause and resume the player. Leaving the
 * update-render loop removes the pulse, deinitialization stops playback, and disposal releases the
 * player and unhooks both handlers.
 */
using Evtero.AudioPlayers;
using Evtero.Components;
using Evtero.Audio;
using Evtero.Models;

namespace Evtero.Scene.V3
{
    public class SoundPlayerNode : AbstractNode
    {
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
        public static readonly MethodMap MethodMap = RegisterMethods(new MethodMap());

        private readonly MonitorFramePulse _framePulse;
        private readonly ComponentLifeMode _mode;

        public readonly SoundModel SoundModel;
        public readonly AbstractPlayer Player;

        public override PropertyMap GetPropertyMap() => PropertyMap;

        public override MethodMap GetMethodMap() => MethodMap;

        protected static new MethodMap RegisterMethods(MethodMap map)
        {
            map.Register<SoundPlayerNode>(nameof(Play), o => o.Play());
            map.Register<SoundPlayerNode>(nameof(Stop), o => o.Stop());

            return AbstractNode.RegisterMethods(map);
        }

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<SoundPlayerNode, bool>("Loop", (o, v) => o.Player.Looping = v, o => o.Player.Looping, false);
            map.Register<SoundPlayerNode, float>("Volume", (o, v) => o.SoundModel.Volume = v, o => o.SoundModel.Volume, 1.0f);
            // Category is stored as an int and cast to VoiceCategory in both directions. The
            // default is 0.
            map.Register<SoundPlayerNode, int>("Category", (o, v) => o.Player.VoiceCategory = (VoiceCategory)v, o => (int)o.Player.VoiceCategory, 0);

            return AbstractNode.RegisterProperties(map);
        }

        public SoundPlayerNode(Game game, AbstractPlayer player, ComponentLifeMode mode)
            : base(game)
        {
            Player = player;
            SoundModel = new SoundModel();

            _mode = mode;
            _framePulse = new MonitorFramePulse(game.EndFramePulse);
            _framePulse.PausePulsate += OnPausePulse;
            _framePulse.ResumePulsate += OnResumePulse;
        }

        public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            base.Update(time, transformModel, customModels);

            Game.PulserPass.Add(_framePulse);

            // Unlike SoundModelNode, this node does not put its own model into the array, so it
            // reads the caller's array as-is. It runs after base.Update here, but before the base
            // in CalculateModels.
            SoundModel.CalculateWorldParams(customModels[SoundModel.IntType] as SoundModel ?? SoundModel.Identity);
            // Copying WorldVolume every update keeps the player in step with volume changes on
            // this node or its ancestors.
            Player.Volume = SoundModel.WorldVolume;
        }

        public override void CalculateModels(TransformModel transformModel, AbstractModel[] customModels)
        {
            SoundModel.CalculateWorldParams(customModels[SoundModel.IntType] as SoundModel ?? SoundModel.Identity);

            base.CalculateModels(transformModel, customModels);
        }

        public bool Play()
        {
            // Monitoring is started only in Single mode. In any other mode Play does not start the
            // monitor here.
            if (_mode == ComponentLifeMode.Single)
                _framePulse.StartMonitor();

            // Returns whatever the player reports for starting playback.
            return Player.Play();
        }

        public void Stop()
        {
            Player.Stop();

            // The monitor is stopped whatever the mode, so Stop also undoes the Single-mode start
            // in Play.
            _framePulse.StopMonitor();
        }

        private void OnPausePulse()
        {
            Player.Pause();
        }

        private void OnResumePulse()
        {
            Player.Resume();
        }

        public override void SetInUpdateRenderLoop(bool inLoop)
        {
            base.SetInUpdateRenderLoop(inLoop);

            if (inLoop == false)
                Game.PulserPass.Remove(_framePulse);
        }

        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();

            // Called after the base deinitialization, so the sound and the pause/resume monitoring
            // end once the node is deinitialized.
            Stop();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing == true)
            {
                Player.Dispose();
                // Unhooking the handlers keeps the pulse from calling into a node whose player has
                // just been disposed.
                _framePulse.PausePulsate -= OnPausePulse;
                _framePulse.ResumePulsate -= OnResumePulse;
            }
        }
    }
}
