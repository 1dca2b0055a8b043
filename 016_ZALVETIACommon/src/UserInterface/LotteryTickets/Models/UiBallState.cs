using System;

namespace ZALVETIA.Common.UserInterface.LotteryTickets.Models
{
    /// <summary>
    /// How the lottery tooltip shows one ball: the commands that switch its balls, ball text,
    /// progress bar skin and range text to that ball's look.
    /// </summary>
    public class UiBallState
    {
        private readonly Action _balls;
        private readonly Action _ballText;
        private readonly Action _skin;
        private readonly Action _rangeText;

        public UiBallState(Action balls, Action ballText, Action skin, Action rangeText, BallTypes type)
        {
            _balls = balls;
            _ballText = ballText;
            _skin = skin;
            _rangeText = rangeText;
            Type = type;
        }

        public BallTypes Type { get; }

        /// <summary>
        /// Shows the ball: every part of the tooltip switches to its look.
        /// </summary>
        public void Activate()
        {
            _balls();
            _ballText();
            _skin();
            _rangeText();
        }
    }
}
