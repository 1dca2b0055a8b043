/*
 * Comparison tests from Never to Always, with values 0 to 7.
 */
namespace Evtero.Graphics
{
    public enum CompareFunction
    {
        Never = 0,
        Less = 1,
        LessOrEqual = 2,
        Greater = 3,
        GreaterOrEqual = 4,
        Equal = 5,
        NotEqual = 6,
        Always = 7,

        // The names the OpenGL code uses.
        LessEqual = LessOrEqual,
        /// <summary>
        /// The aliases share their values, so a switch cannot list both names as separate cases.
        /// </summary>
        GreaterEqual = GreaterOrEqual,
    }
}
