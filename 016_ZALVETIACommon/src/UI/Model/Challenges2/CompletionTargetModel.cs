using System;

namespace ZALVETIA.Common.UI.Model.Challenges2
{
    /// <summary>
    /// How far a daily quest's target is: the amount achieved of the amount required, and the
    /// progress in percent (0 to 100).
    /// </summary>
    public class CompletionTargetModel
    {
        public CompletionTargetModel(double achieved, double required)
        {
            Achieved = achieved;
            Required = required;
        }

        public double Achieved { get; }

        public double Required { get; }

        /// <summary>
        /// Whole percents, rounded down and kept within 0..100; 100 where nothing is required.
        /// </summary>
        public int Progress => Required <= 0 ? 100 : (int)Math.Max(0, Math.Min(100, Math.Floor(Achieved * 100 / Required)));
    }
}
