// Stand-in for Java.Interop's JNI environment: no Java VM runs on this host, so the VM's pointer
// is null; the JNI version is the one Android's VM reports.
using System;

namespace Java.Interop
{
    public static class JniEnvironment
    {
        public static JniRuntime Runtime { get; } = new JniRuntime();

        public static class References
        {
            /// <summary>The invocation interface of the process's Java VM; 0 (JNI_OK).</summary>
            public static int GetJavaVM(out IntPtr invocationPointer)
            {
                invocationPointer = IntPtr.Zero;
                return 0;
            }
        }
    }

    public class JniRuntime
    {
        public JniVersion JniVersion => JniVersion.v1_6;
    }

    public enum JniVersion
    {
        v1_2 = 0x00010002,
        v1_4 = 0x00010004,
        v1_6 = 0x00010006
    }
}
