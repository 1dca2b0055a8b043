/*
 * Checks an app event name and throws ArgumentException at the first rule it breaks: null, empty,
 * starting with whitespace or a hyphen, or longer than 40 characters.
 */
using System;

namespace Facebook.Common
{
    public class AppEventValidator
    {
        private const int MaxAppEventNameLength = 40;

        public void ValidateNameAndThrow(string name)
        {
            if (name == null)
            {
                throw new ArgumentException("Event name should not be null");
            }

            if (name.Length == 0)
            {
                throw new ArgumentException("Event name should not be empty");
            }

            // The empty check runs first, so reading index 0 here cannot go out of range.
            if (char.IsWhiteSpace(name, 0) || name[0] == '-')
            {
                throw new ArgumentException("Event name must not have a space or hyphen as the first character");
            }

            if (name.Length > MaxAppEventNameLength)
            {
                throw new ArgumentException("Event names should be 40 characters or less");
            }
        }
    }
}
