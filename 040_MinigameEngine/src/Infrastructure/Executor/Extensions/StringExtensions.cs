/*
 * Helpers for the "{name}" placeholder syntax used by message expressions. Every search uses only
 * the first '{' and the first '}'.
 */
namespace MinigameEngine.Infrastructure.Executor.Extensions
{
    public static class StringExtensions
    {
        public static bool ContainsCurlyBraces(this string expression)
        {
            // True only when both braces exist and the first '{' comes before the first '}', so
            // "}a{" gives false.
            return expression.Contains("{") &&
                   expression.Contains("}") &&
                   expression.IndexOf('{') < expression.IndexOf('}');
        }

        public static string GetStringBetweenCurlyBraces(this string expression)
        {
            var startIndex = expression.IndexOf('{');
            var endIndex = expression.IndexOf('}');
            if (startIndex < 0 || endIndex < 0 || endIndex < startIndex)
            {
                return string.Empty;
            }
            // "Score: {points} pts" gives "points".
            return expression.Substring(startIndex + 1, endIndex - startIndex - 1);
        }

        public static string WrappedWithCurlyBraces(this string expression)
        {
            return "{" + expression + "}";
        }

        public static bool JustParameterInCurlyBraces(this string expression)
        {
            // Checks only the first and last characters, not what lies between them.
            return expression[0] == '{' && expression[expression.Length - 1] == '}';
        }
    }
}
