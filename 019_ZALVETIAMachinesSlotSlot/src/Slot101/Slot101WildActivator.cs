using System.Collections.Generic;
using Evtero;
using Evtero.Components;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.Components;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot101
{
    /// <summary>
    /// WildActivator with moving all wilds overlays to stopped reels scene.
    /// </summary>
    internal class Slot101WildActivator : IReelAnimationActivator
    {
        /// <summary>
        /// Scene that draws copies of winning wild icons on top of the stopped reels.
        /// </summary>
        private readonly IReelsIconsObject _wildsDesriptionScene;
        private readonly GameComponent _wildStaticIcon;
        private readonly float _duration;
        private readonly int _wildIconId;

        /// <summary>
        /// Reel engine instance
        /// </summary>
        public ReelEngine Engine { get; set; }
        
       /// <summary>
       /// WildActivator with moving wilds to special description scene. implements <see cref="IReelAnimationActivator" />
       /// </summary>
       /// <param name="reelEngine">Reel engine instance</param>
       /// <param name="wildsDesriptionScene">scene where wilds will be duplicated</param>
       /// <param name="wildIconId">defines wild icon index</param>
       /// <param name="staticIconId">defines static wild icon index</param>
        public Slot101WildActivator(ReelEngine reelEngine, IReelsIconsObject wildsDesriptionScene, int wildIconId, int staticIconId = -1)
        {
            _wildsDesriptionScene = wildsDesriptionScene;
            Engine = reelEngine;
            _wildIconId = wildIconId;
            // Wild duration is the length of the wild icon's default action, taken once at
            // construction.
            _duration = reelEngine.IconModel.Icon(_wildIconId).GetActions()[string.Empty].DurationInMilliseconds;
            // A staticIconId of -1 means the animated wild icon is drawn statically instead of a
            // separate static icon.
            _wildStaticIcon = reelEngine.IconModel.Icon(staticIconId == -1 ? wildIconId : staticIconId, animated: false);
        }

        public void Deinitialize()
        {
        }

        /// <summary>
        /// Runs wild bump animation and describes all wilds on scene layer
        /// </summary>
        /// <param name="reelNumber">reel number</param>
        /// <param name="iconPosition">icon index on reel</param>
        /// <param name="iconIndex">icon from response</param>
        /// <param name="animationNumber">index of animation (not used)</param>
        public void Start(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            // Only wild icons are handled; every other icon is ignored here.
            if (iconIndex != _wildIconId)
                return;

            // Overlays are drawn at the positions stored by SetWildsPositions; clearing them
            // afterwards means later wilds in the same win do not add duplicates.
            foreach (var position in _winPositions)
            {
                _wildsDesriptionScene.DrawableIcons.Add(new IconsInfo { Icon = _wildStaticIcon, Position = position });
            }
            _winPositions.Clear();

            var stoppedIcon = Engine.GetStopedEntity(reelNumber, iconPosition);
            Engine.StartAnimation(stoppedIcon, string.Empty);
        }

        /// <summary>
        /// Stops wild animation and removes wilds from description scene
        /// </summary>
        /// <param name="reelNumber">reel number</param>
        /// <param name="iconPosition">icon index on reel</param>
        /// <param name="iconIndex">icon from response</param>
        /// <param name="animationNumber">index of animation (not used)</param>
        public void Stop(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            if (iconIndex != _wildIconId)
                return;
            
            var stoppedIcon = Engine.GetStopedEntity(reelNumber, iconPosition);
            Engine.StopAnimation(stoppedIcon, string.Empty);

            // Clears every overlay, not only the one for this icon.
            _wildsDesriptionScene.DrawableIcons.Clear();
            _winPositions.Clear();
        }

        /// <summary>
        /// Defines animation duration (twice the icon animation for non-wild icons, 0 if there is no icon)
        /// </summary>
        /// <param name="reelNumber">reel number</param>
        /// <param name="iconPosition">icon index on reel</param>
        /// <param name="iconIndex">icon from response</param>
        /// <param name="animationNumber">index of animation (not used)</param>
        /// <returns>animation duration</returns>
        public float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            // Wilds last one animation length; other icons last twice their animation length, and
            // 0 when the icon model returns no icon. For example, a 500 ms icon gives 1000 ms.
            if (iconIndex == _wildIconId)
                return _duration;
            
            var icon = Engine.IconModel.Icon(iconIndex, reelIndex: reelNumber);
            return icon?.GetActions()[string.Empty].DurationInMilliseconds * 2 ?? 0f;
        }
        
        /// <summary>
        /// Replaced by reference, so the caller's list is the one that Start later clears.
        /// </summary>
        private List<Vector2D> _winPositions = new List<Vector2D>();
        public void SetWildsPositions(List<Vector2D> positions)
        {
            _winPositions = positions;
        }
    }
}
