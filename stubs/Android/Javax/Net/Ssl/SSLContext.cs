// Stand-in for javax.net.ssl: an SSL context carries the trust managers it is set up with, and its
// socket factory hands them on to whoever makes the TLS connection (the OkHttp stand-in).
using System;
using Android.Runtime;
using Java.Security;
using X509Certificate = Java.Security.Cert.X509Certificate;

namespace Javax.Net.Ssl
{
    public interface IKeyManager : IJavaObject { }
    public interface ITrustManager : IJavaObject { }

    public interface IX509TrustManager : ITrustManager
    {
        void CheckClientTrusted(X509Certificate[] chain, string authType);
        void CheckServerTrusted(X509Certificate[] chain, string authType);
        X509Certificate[] GetAcceptedIssuers();
    }

    [Register("javax/net/ssl/X509ExtendedTrustManager", DoNotGenerateAcw = true)]
    public abstract class X509ExtendedTrustManager : Java.Lang.Object, IX509TrustManager
    {
        public abstract void CheckClientTrusted(X509Certificate[] chain, string authType, Java.Net.Socket socket);
        public abstract void CheckClientTrusted(X509Certificate[] chain, string authType, SSLEngine engine);
        public abstract void CheckServerTrusted(X509Certificate[] chain, string authType, Java.Net.Socket socket);
        public abstract void CheckServerTrusted(X509Certificate[] chain, string authType, SSLEngine engine);
        public abstract void CheckClientTrusted(X509Certificate[] chain, string authType);
        public abstract void CheckServerTrusted(X509Certificate[] chain, string authType);
        public abstract X509Certificate[] GetAcceptedIssuers();
    }

    [Register("javax/net/ssl/SSLEngine", DoNotGenerateAcw = true)]
    public abstract class SSLEngine : Java.Lang.Object { }

    public interface ISSLSession : IJavaObject { }

    [Register("javax/net/ssl/SSLSocketFactory", DoNotGenerateAcw = true)]
    public class SSLSocketFactory : Java.Lang.Object
    {
        internal SSLSocketFactory(ITrustManager[] trustManagers) { TrustManagers = trustManagers; }
        internal ITrustManager[] TrustManagers { get; }
    }

    [Register("javax/net/ssl/SSLContext", DoNotGenerateAcw = true)]
    public class SSLContext : Java.Lang.Object
    {
        SSLContext(string protocol) { Protocol = protocol; }

        public string Protocol { get; }
        public SSLSocketFactory SocketFactory { get; private set; }

        /// <summary>
        /// Any protocol name is accepted here; Java's SSLContext.getInstance throws
        /// NoSuchAlgorithmException for one it lacks.
        /// </summary>
        public static SSLContext GetInstance(string protocol) => new SSLContext(protocol);

        /// <summary>
        /// Key managers and the random source are ignored here, and SocketFactory stays null until
        /// Init, where Java throws IllegalStateException.
        /// </summary>
        public void Init(IKeyManager[] km, ITrustManager[] tm, SecureRandom random) => SocketFactory = new SSLSocketFactory(tm ?? Array.Empty<ITrustManager>());
    }
}
