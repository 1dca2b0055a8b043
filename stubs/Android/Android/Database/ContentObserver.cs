// Stand-in for Android.Database.ContentObserver: an observer of a URI hears each change of it (and
// of the URIs under it, if it asked for descendants) through its handler.
using System;
using Android.OS;
using Android.Runtime;

namespace Android.Database
{
    [Register("android/database/ContentObserver", DoNotGenerateAcw = true)]
    public abstract class ContentObserver : Java.Lang.Object
    {
        readonly Handler handler;

        protected ContentObserver(Handler handler) { this.handler = handler; }
        protected ContentObserver(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual void OnChange(bool selfChange) { }
        public virtual bool DeliverSelfNotifications() => false;

        internal void DispatchChange(bool selfChange)
        {
            if (handler != null)
                handler.Post(() => OnChange(selfChange));
            else
                OnChange(selfChange);
        }
    }
}
