using Evtero;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.Model.Challenges.Event
{
    /// <summary>
    /// Asks the challenges' "more info" tooltip to show a mission: its name, description and icon,
    /// at a place, completed or not.
    /// </summary>
    public class ChallengeMoreInfoTooltipShowEvent
    {
        public ChallengeMoreInfoTooltipShowEvent(string name, string description, SpriteNode icon, Vector2D position, bool isCompleted)
        {
            Name = name;
            Description = description;
            Icon = icon;
            Position = position;
            IsCompleted = isCompleted;
        }

        public string Name { get; }

        public string Description { get; }

        public SpriteNode Icon { get; }

        public Vector2D Position { get; }

        public bool IsCompleted { get; }
    }

    /// <summary>
    /// Asks the challenges' "more info" tooltip to close.
    /// </summary>
    public class ChallengeMoreInfoTooltipCloseEvent
    {
    }
}
