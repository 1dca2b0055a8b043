// Stand-in for java.net's proxy, socket address and socket types.
using System;
using Android.Runtime;

namespace Java.Net
{
    [Register("java/net/Proxy", DoNotGenerateAcw = true)]
    public class Proxy : Java.Lang.Object
    {
        public Proxy(Type type, SocketAddress sa)
        {
            ProxyType = type;
            Address = sa;
        }

        public Type ProxyType { get; }
        public SocketAddress Address { get; }

        [Register("java/net/Proxy$Type", DoNotGenerateAcw = true)]
        public sealed class Type : Java.Lang.Enum
        {
            Type() : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer) { }
            /// <summary>
            /// Only HTTP is defined here; java.net.Proxy.Type also has DIRECT and SOCKS.
            /// </summary>
            public static Type Http { get; } = new Type();
        }
    }

    [Register("java/net/SocketAddress", DoNotGenerateAcw = true)]
    public abstract class SocketAddress : Java.Lang.Object
    {
    }

    [Register("java/net/InetSocketAddress", DoNotGenerateAcw = true)]
    public class InetSocketAddress : SocketAddress
    {
        public InetSocketAddress(string hostname, int port)
        {
            HostName = hostname;
            Port = port;
        }

        public string HostName { get; }
        public int Port { get; }
    }

    [Register("java/net/Socket", DoNotGenerateAcw = true)]
    public class Socket : Java.Lang.Object
    {
    }
}
