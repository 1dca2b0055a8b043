/*
 * Plain mutable fields recording a download's outcome: success, two kinds of cancellation, and an
 * error.
 */
using System;

namespace RemoteResources
{
	public class DownloadResult
	{
		public bool IsSuccess;
		public bool IsCanceled;
		public bool IsForciblyCanceled;
		public Exception Error;
	}
}
