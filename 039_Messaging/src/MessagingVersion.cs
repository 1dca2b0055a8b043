/*
 * Library version, parsed once from Text into a Version.
 */
using System;

namespace Messaging
{
	public class MessagingVersion
	{
        public const string Text = "4.3.11";

		public static readonly Version Value = new Version(Text);
	}
}
