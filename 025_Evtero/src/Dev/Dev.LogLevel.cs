/*
 * Log levels as bit flags, one bit each; every Up value combines a level with all the higher bits,
 * so UpDebug equals All.
 */
namespace Evtero.Dev
{
	[System.Flags]
	public enum LogLevel
	{
		None = 0,
		Debug = 1,
		Info = 2,
		Warning = 4,
		Error = 8,

		UpDebug = Debug | Info | Warning | Error,
		UpInfo = Info | Warning | Error,
		UpWarning = Warning | Error,
		All = Debug | Info | Warning | Error
	}
}
