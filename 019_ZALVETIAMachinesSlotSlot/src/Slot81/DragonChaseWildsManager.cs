/*
 * Shows the dragon chase wild transformation in placeholder nodes of an animation scene. The
 * constructor reads the sprite names of icons 20 and 21 and the sound of icon 20, and maps each
 * container_icon_N node it finds to N. Prepare records positions and shows the static sprite
 * there. Run swaps those sprites for video nodes sharing one player, starts the video and sound,
 * waits the given duration, then shows the transformed sprite. Clear forgets the positions and
 * empties every placeholder; since positions accumulate until Clear, the order is Prepare, Run,
 * Clear.
 */
using System.Collections.Generic;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using Evtero;
using Evtero.Content;
using Evtero.Scene.V1;
using Evtero.Scene.V2ToV3Migration;
using Evtero.Scene.V3;
using Evtero.Video;
using Node2SceneObject = Evtero.Scene.V2ToV3Migration.Node2SceneObject;

// ReSharper disable once CheckNamespace
namespace ZALVETIA.Machines.Slot.Slot.Slot81
{
    class DragonChaseWildsManager
    {
        private const int STATIC_WILD_INDEX = 20;
        private const int TRANSFORMED_WILD_INDEX = 21;

        private readonly Dictionary<int, AbstractNode> _placeholders = new Dictionary<int, AbstractNode>();
        private readonly List<int> _positions = new List<int>();

        private readonly VideoPlayer _commonVideoPlayer;
        private readonly string _spriteStaticName;
        private readonly string _spriteTransformedName;
        private readonly IContentManager _componentManager;
        private readonly Game _game;
        private readonly int _duration;
        private readonly ReelsEngine.V2ToV3Migration.ISoundPlayerWrapper _sound;

        public DragonChaseWildsManager(Game game, IContentManager componentManager, IIconModel iconModel, AbstractNode activeAnimScene, VideoPlayer commonVideoPlayer, int duration, int countPositions)
        {
            _game = game;
            _componentManager = componentManager;
            _duration = duration;
            _commonVideoPlayer = commonVideoPlayer;

            var icon20 = iconModel.Icon(STATIC_WILD_INDEX, false);
            var icon21 = iconModel.Icon(TRANSFORMED_WILD_INDEX, false);

            _sound = iconModel.GetIconSound(STATIC_WILD_INDEX);
            // Assumes each icon's first child has a first child that is a SpriteNode; otherwise
            // this line throws.
            _spriteStaticName = (icon20.GetChildren()[0].GetChildren()[0] as SpriteNode).SpriteName;
            _spriteTransformedName = (icon21.GetChildren()[0].GetChildren()[0] as SpriteNode).SpriteName;

            // Missing placeholder ids are skipped, so a later Prepare or Run with such a position
            // throws KeyNotFoundException.
            for (var i = 0; i < countPositions; i++)
            {
                var placeholder = activeAnimScene.FindById<AbstractNode>($"container_icon_{i}");
                if (placeholder != null)
                {
                    _placeholders.Add(i, placeholder);
                }
            }
        }        

        /// <summary>
        /// A position given twice is stored twice and gets two sprites in its placeholder.
        /// </summary>
        public void Prepare(IEnumerable<int> positions)
        {
            foreach (var position in positions)
            {
                _positions.Add(position);
                var videoPlaceholderSprite = new SpriteNode(_game, _componentManager) {SpriteName = _spriteStaticName};
                _placeholders[position].AddChild(videoPlaceholderSprite);
            }
        }

        /// <summary>
        /// Being async void, it returns to the caller at the await, so the caller can't wait for
        /// the transformed sprites to appear.
        /// </summary>
        public async void Run()
        {
            RemoveChildrenInPlaceholders();
            foreach (var position in _positions)
            {
                var videoScene = new VideoSceneObject(_game, _componentManager, _commonVideoPlayer);
                videoScene.VideoPlayer.Loop = false;
                _placeholders[position].AddChild(new Node2SceneObject(_game, videoScene));
            }
            // Every video node uses _commonVideoPlayer, so this single Start call drives them all.
            _commonVideoPlayer.Start(0);

            if (_sound != null)
            {
                // Looping is turned off and the sound is stopped before Play so it plays once per
                // run.
                _sound.Loop = false;
                _sound.Stop();
                _sound.Play();
            }

            await GameTimer.Wait(_duration);

            // If Clear runs during the wait, the loop below sees an empty list and adds no
            // transformed sprites.
            RemoveChildrenInPlaceholders();
            foreach (var position in _positions)
            {
                var videoFinishedSprite = new SpriteNode(_game, _componentManager) {SpriteName = _spriteTransformedName};
                _placeholders[position].AddChild(videoFinishedSprite);
            }
        }

        public void Clear()
        {
            _positions.Clear();
            RemoveChildrenInPlaceholders();
        }
           
        /// <summary>
        /// Empties every mapped placeholder, not only the recorded positions.
        /// </summary>
        private void RemoveChildrenInPlaceholders()
        {
            foreach (var kvp in _placeholders)
            {
                kvp.Value.RemoveAllChildren();
            }
        }
    }
}
