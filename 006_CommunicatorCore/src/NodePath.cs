/*
 * Addresses a node by the child index taken at each level, with each index stored as a short.
 * WithStep copies the steps into a new array one longer, so extending a path never changes the
 * original. ToString joins the steps with commas.
 */
using System;

namespace Communicator.Core
{
    public class NodePath
    {
        #region Head

        public NodePath()
        {
            Steps = new short[0];
        }

        #endregion Head

        #region Public Properties

        public short[] Steps { get; set; }

        #endregion Public Properties

        #region Public Methods And Operators

        public NodePath WithStep(int index)
        {
            var steps = new short[Steps.Length + 1];
            Array.Copy(Steps, steps, Steps.Length);
            steps[steps.Length - 1] = (short) index;
            return new NodePath {Steps = steps};
        }

        public override string ToString()
        {
            return string.Join(",", Steps);
        }

        #endregion Public Methods And Operators
    }
}
