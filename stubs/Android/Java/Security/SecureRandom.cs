// Stand-in for java.security's SecureRandom and X509Certificate (around .NET's certificate).
using Android.Runtime;

namespace Java.Security
{
    [Register("java/security/SecureRandom", DoNotGenerateAcw = true)]
    public class SecureRandom : Java.Lang.Object
    {
    }
}

namespace Java.Security.Cert
{
    [Register("java/security/cert/Certificate", DoNotGenerateAcw = true)]
    public abstract class Certificate : Java.Lang.Object
    {
    }

    [Register("java/security/cert/X509Certificate", DoNotGenerateAcw = true)]
    public class X509Certificate : Certificate
    {
        /// <summary>
        /// Unlike the abstract java.security.cert.X509Certificate, this one is concrete and built
        /// around a .NET certificate.
        /// </summary>
        public X509Certificate(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate) { Certificate = certificate; }
        internal System.Security.Cryptography.X509Certificates.X509Certificate2 Certificate { get; }
    }

    [Register("java/security/cert/CertificateException", DoNotGenerateAcw = true)]
    public class CertificateException : Java.Lang.Exception
    {
        public CertificateException(string message) : base(message) { }
    }
}
