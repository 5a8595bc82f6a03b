// Stand-in for Mono.Android's Java bindings (Java.Lang, Java.Util, Java.Security, Java.Security.Cert) and Org.Json:
// plain managed types, digests and certificates on .NET's own classes.
using System.IO;
using System.Security.Cryptography;

namespace Java.Lang
{
    public class Object
    {
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message) { }
        public Throwable Cause => InnerException as Throwable;
    }

    public class Exception : Throwable
    {
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    public interface ICharSequence
    {
    }

    public class String : Object, ICharSequence
    {
        readonly string _s;
        public String(string s) { _s = s; }
        public override string ToString() => _s;
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public Locale(string language, string country) { Language = language; Country = country; }
        public string Language { get; }
        public string Country { get; }
        public static Locale Default { get; set; } = new Locale("ru", "RU");
        public override string ToString() => Language + "_" + Country;
    }
}

namespace Java.Security
{
    public class GeneralSecurityException : Java.Lang.Exception
    {
        public GeneralSecurityException(string message) : base(message) { }
    }

    public class NoSuchAlgorithmException : GeneralSecurityException
    {
        public NoSuchAlgorithmException(string message) : base(message) { }
    }

    public class MessageDigest : Java.Lang.Object
    {
        readonly HashAlgorithmName _name;
        MessageDigest(HashAlgorithmName name) { _name = name; }

        public static MessageDigest GetInstance(string algorithm)
        {
            switch (algorithm.Replace("-", "").ToUpperInvariant())
            {
                case "SHA1": return new MessageDigest(HashAlgorithmName.SHA1);
            }
            throw new NoSuchAlgorithmException(algorithm);
        }

        public byte[] Digest(byte[] input)
        {
            using var h = IncrementalHash.CreateHash(_name);
            h.AppendData(input);
            return h.GetHashAndReset();
        }
    }
}

namespace Java.Security.Cert
{
    public class CertificateException : Java.Security.GeneralSecurityException
    {
        public CertificateException(string message) : base(message) { }
    }

    public class CertificateEncodingException : CertificateException
    {
        public CertificateEncodingException(string message) : base(message) { }
    }

    public abstract class Certificate : Java.Lang.Object
    {
    }

    public class X509Certificate : Certificate
    {
        readonly System.Security.Cryptography.X509Certificates.X509Certificate2 _cert;
        internal X509Certificate(System.Security.Cryptography.X509Certificates.X509Certificate2 cert) { _cert = cert; }
        public byte[] GetEncoded() => _cert.RawData;
    }

    public class CertificateFactory : Java.Lang.Object
    {
        public static CertificateFactory GetInstance(string type)
        {
            if (type.Replace(".", "").ToUpperInvariant() != "X509")
                throw new CertificateException(type);
            return new CertificateFactory();
        }

        public Certificate GenerateCertificate(Stream inStream)
        {
            var ms = new MemoryStream();
            inStream.CopyTo(ms);
            try
            {
                return new X509Certificate(System.Security.Cryptography.X509Certificates.X509CertificateLoader.LoadCertificate(ms.ToArray()));
            }
            catch (CryptographicException e)
            {
                throw new CertificateException(e.Message);
            }
        }
    }
}

namespace Org.Json
{
    public class JSONObject : Java.Lang.Object
    {
    }
}
