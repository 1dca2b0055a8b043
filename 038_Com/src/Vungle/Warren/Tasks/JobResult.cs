using System;
using Android.Runtime;
using Java.Lang;
using Object = Java.Lang.Object;

namespace Com.Vungle.Warren.Tasks
{
    //
    // Summary:
    //     A class that holds all possible result of the job
    [Register("com/vungle/warren/tasks/Job$Result", DoNotGenerateAcw = true)]
    public abstract class JobResult  : Object
    {
        /// <summary>
        /// These values must match the Java Job.Result constants, because OnRunJob returns them as
        /// raw ints across JNI.
        /// </summary>
        [Register("SUCCESS")]
        public const int Success = 0;
        

        [Register("FAILURE")]
        public const int Failure = 1;
        
        [Register("RESCHEDULE")]
        public const int Reschedule = 2;

        /// <summary>
        /// The internal constructor means no code outside this assembly can derive from or create
        /// this holder of constants.
        /// </summary>
        internal JobResult()
        {
        }
    }

    //
    // Summary:
    //     A class that holds all possible result of the job
    [Register("com/vungle/warren/tasks/Job$Result", DoNotGenerateAcw = true)]
    [Obsolete("Use the 'JobResult' type. This type will be removed in a future release.")]
    public abstract class JobResultConsts : JobResult
    {
        /// <summary>
        /// The private constructor means this type only carries constants inherited from JobResult.
        /// </summary>
        private JobResultConsts()
        {
        }
    }

}
