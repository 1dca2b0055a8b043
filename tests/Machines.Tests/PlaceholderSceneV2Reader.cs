using System.IO;
using System.Linq;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Audio;
using Evtero.AudioPlayers;
using Evtero.Content;
using Evtero.Fsm;
using Evtero.Rules;
using Evtero.Scene;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;

namespace Machines.Tests
{
    /// <summary>
    /// Builds a placeholder scene of the older scene form (the machines whose scenes are V2): a scene object holding the
    /// objects its file names, in the form the V3 placeholder reader takes ("button ID", "node ID", "text ID", "render ID" (a render target), "texture ID", "progress ID" (a bar), "sound ID PARENT" or
    /// "control ID", then the states its state machine goes to (a button's too), "*STATE" the one it starts in; "@PARENT" last puts it in the node PARENT).
    /// </summary>
    internal sealed class PlaceholderSceneV2Reader : IContentTypeReader<SceneObject>
    {
        public object ReadObject(TypeReaderContext context, object instance) => ReadType(context, instance);

        public SceneObject ReadType(TypeReaderContext context, object instance)
        {
            // A fresh scene for each load, as the engine's scene readers give (a popup shown again after it was disposed).
            context.ResourceInfo.DisableCaching();
            var game = context.Support.Game;
            var root = new SceneObject(game) { Id = "root" };
            foreach (var words in new StreamReader(context.Stream).ReadToEnd().Split('\n').Select(l => l.Trim().Split(' ')).Where(l => l.Length >= 2))
            {
                // "... @PARENT" last: the object stands in the node PARENT.
                var parent = words[^1].StartsWith('@') ? root.FindById<SceneObject>(words[^1].Substring(1)) : null;
                var line = parent == null ? words : words[..^1];
                // "control root ...": the scene's root itself.
                var node = line[1] == root.Id ? root : line[0] == "button" ? new Button(game) : line[0] == "text" ? new BitmapTextSceneObject(game, null)
                    : line[0] == "sound" ? new SilentSoundSceneObject(game) : line[0] == "render" ? new RenderTargetSceneObject(game)
                    : line[0] == "texture" ? new TextureSceneObject(game, null) : line[0] == "progress" ? new ProgressBar(game) : new SceneObject(game);
                node.Id = line[1];
                if (line.Length > 2 && line[0] == "node")
                {
                    // "node ID WIDTHxHEIGHT": a holder that the code lays its content out in.
                    var size = line[2].Split('x').Select(int.Parse).ToArray();
                    node.BoundingRect = new Rectangle(0, 0, size[0], size[1]);
                }
                if (line[0] == "control" || line[0] == "button" && line.Length > 2)
                {
                    // It rests in "idle" (or in the state named "*ID", as a real scene starts in the state it names) and goes to
                    // each named state on its event; from one named "NAME^" back to "idle" once it has played.
                    var states = new ExclusiveState();
                    var all = line.Skip(2).Select(id => id.TrimStart('*').TrimEnd('^')).Prepend("idle").Select(id => new ExclusiveState(states) { Id = id, EnterAction = new EmptyIntervalAction(100) }).ToList();
                    states.InitialState = all.Find(state => line.Contains("*" + state.Id)) ?? all[0];
                    foreach (var played in all.Where(state => line.Contains(state.Id + "^")))
                    {
                        played.EnterActionDone += () => states.SendEvent(new Evtero.Events.ParamEvent<string>("idle"));
                    }
                    foreach (var from in all)
                    {
                        foreach (var to in all)
                        {
                            new RuleTransition(to, from) { Rule = new ParameterRule<string>(to.Id) };
                        }
                    }
                    node.StateMachine = states;
                    states.Start();
                }
                if (line[0] == "sound" && line.Length > 2)
                {
                    // "sound ID PARENT": a sound player (of a silent sound) in the node PARENT.
                    root.FindById<SceneObject>(line[2]).AddChild(node);
                }
                else if (node != root)
                {
                    (parent ?? root).AddChild(node);
                }
            }
            return root;
        }

        /// <summary>
        /// A player of a hundredth of a second of silence (the scenes hold no sound): it plays on the platform's device and
        /// ends as a sound does, telling its end.
        /// </summary>
        internal static SoundPlayer SilentSoundPlayer(Game game)
        {
            var format = new PcmFormat(8000, 16, 1);
            var silence = new byte[PcmFormat.SizeInBytes(format, 0.01f)];
            var buffer = game.AudioDevice.CreateAudioBuffer(silence.Length);
            buffer.SetData(format, silence);
            return new SoundPlayer(game.AudioSupport, game.Platform.GameThreadEnvironment) { SoundResource = new SoundResource(game.AudioDevice, format, buffer) };
        }

        /// <summary>A sound player of a silent sound: it plays and ends silently.</summary>
        private sealed class SilentSoundSceneObject : SoundPlayerSceneObject
        {
            public SilentSoundSceneObject(Game game)
                : base(game, SilentSoundPlayer(game), ComponentLifeMode.Default)
            {
            }
        }
    }
}
