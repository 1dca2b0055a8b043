/*
 * Holds the error value and message from an OnUnityServicesError callback, handed to event
 * handlers as read-only P0 and P1.
 */
using System;

using Android.Runtime;

namespace Com.Unity3d.Services {
	public class UnityServicesEventArgs : global::System.EventArgs {

		public UnityServicesEventArgs (Com.Unity3d.Services.UnityServices.UnityServicesError p0, string p1)
		{
			this.p0 = p0;
			this.p1 = p1;
		}

		Com.Unity3d.Services.UnityServices.UnityServicesError p0;
		public Com.Unity3d.Services.UnityServices.UnityServicesError P0 {
			get { return p0; }
		}

		string p1;
		public string P1 {
			get { return p1; }
		}
	}
}
