/*
 * Checks the two headers required of each incoming transport message and collects every problem
 * rather than stopping at the first.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Nucleus;

namespace Messaging.Validation
{
	public class TransportMessageValidator
	{
		/// <summary>
		/// validationErrors is never null; the result is true only when it stays empty.
		/// </summary>
		public static bool Validate([NotNull] Message<string> transportMessage, out List<string> validationErrors)
		{
			validationErrors = new List<string>();

			string headerValueString;
			if (transportMessage.Headers.TryGetValue("explicit-confirmation", out headerValueString))
			{
				bool unused;
				// Only text bool.TryParse accepts, such as "true" or "False", passes; "yes" or "1"
				// adds an error.
				if (!bool.TryParse(headerValueString, out unused))
				{
					validationErrors.Add("Unexpected header value type for \"explicit-confirmation\". "
						+ $"Expected {typeof(bool)}");
				}
			}
			else
			{
				validationErrors.Add("Missing required header \"explicit-confirmation\"");
			}

			if (transportMessage.Headers.TryGetValue("message-type", out headerValueString))
			{
				// A message-type header that is present but empty is reported separately from a
				// missing one.
				if (string.IsNullOrEmpty(headerValueString))
				{
					validationErrors.Add("Empty header value type for \"message-type\"");
				}
			}
			else
			{
				validationErrors.Add("Missing required header \"message-type\"");
			}

			return !validationErrors.Any();
		}
	}
}
