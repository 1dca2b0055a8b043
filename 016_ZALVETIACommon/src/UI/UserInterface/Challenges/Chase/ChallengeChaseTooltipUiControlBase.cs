using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Evtero.Scene.V3;
using Slots.Common.API.Model.Challenges;
using Slots.Common.Screen;
using ZALVETIA.Common.Model.Challenges;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Chase
{
    /// <summary>
    /// The tooltip of a chase: one text per challenge type, showing the user's score in it.
    /// </summary>
    public abstract class ChallengeChaseTooltipUiControlBase : UiControl
    {
        /// <summary>
        /// The text node that shows each challenge type's score; filled by the tooltips as they initialize.
        /// </summary>
        protected readonly Dictionary<ChallengeType, BitmapTextNode> TooltipTextMap = new Dictionary<ChallengeType, BitmapTextNode>();

        protected ChallengeChaseTooltipUiControlBase(AbstractNode root)
            : base(root)
        {
        }

        /// <summary>
        /// Writes each score into the text of its type (types without a text are left out) and shows the tooltip.
        /// </summary>
        public Task ShowAsync(IList<ChallengeScoresData> scoresData)
        {
            if (scoresData != null)
            {
                foreach (ChallengeScoresData data in scoresData)
                {
                    if (TooltipTextMap.TryGetValue(data.Type, out BitmapTextNode text) && text != null)
                    {
                        text.TextRenderer.Text = FormatScore(data.Score);
                    }
                }
            }
            return ShowInfoInternalAsync();
        }

        protected abstract Task ShowInfoInternalAsync();

        protected virtual string FormatScore(double score)
        {
            return score.ToString("#,0", CultureInfo.InvariantCulture);
        }

        public abstract void Hide();
    }
}
