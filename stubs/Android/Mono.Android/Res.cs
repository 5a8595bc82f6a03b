// Stand-in for Mono.Android's Android.Content.Res, Android.Content.PM, Android.Util, Android.Runtime and Android.Resource:
// values read from the app's values*/*.xml, the manifest's package name and one self-signed certificate per data folder.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using Android.Util;
using Java.Util;

namespace Android
{
    public static class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
        }

        public static class Attribute
        {
            public const int AlertDialogIcon = 16843605;
        }
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Locale Locale { get; set; }
    }

    public class Resources : Java.Lang.Object
    {
        internal Resources() { }
        /// <summary>
        /// Fixed at ru-RU here; Android starts from the device's locale.
        /// </summary>
        public Configuration Configuration { get; } = new Configuration { Locale = new Locale("ru", "RU") };
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public void UpdateConfiguration(Configuration config, DisplayMetrics metrics)
        {
            // Only the locale is taken over; the metrics argument and every other configuration
            // field are ignored, unlike Android.
            if (config?.Locale != null)
                Configuration.Locale = config.Locale;
        }

        XElement Value(int id)
        {
            var name = StandIn.ResourceTable.NameOf(id);
            return (name == null ? null : StandIn.ResourceTable.Value(StandIn.ResourceTable.TypeOf(id), name))
                ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        string Text(XElement e) => StandIn.ResourceTable.Resolve(e);

        public string GetString(int id) => Text(Value(id));
        public string[] GetStringArray(int id) => Value(id).Elements("item").Select(Text).ToArray();
        public int GetInteger(int id) => int.Parse(Text(Value(id)));
        public int GetColor(int id) => Color(Text(Value(id)));

        /// <summary>
        /// The unit suffix is dropped and every value is scaled by Density, so "12px" and "12sp"
        /// both give 36 here. Android leaves px unscaled and scales sp by ScaledDensity.
        /// </summary>
        public float GetDimension(int id)
        {
            var v = Text(Value(id));
            var n = v.TrimEnd("abcdefghijklmnopqrstuvwxyz".ToCharArray());
            return float.Parse(n, System.Globalization.CultureInfo.InvariantCulture) * DisplayMetrics.Density;
        }

        internal static int Color(string v)
        {
            var h = v.TrimStart('#');
            // Only a 6-digit value gets an opaque alpha. Unlike Android, the 3-digit #RGB form is
            // not expanded.
            return (int)(Convert.ToUInt32(h, 16) | (h.Length == 6 ? 0xFF000000u : 0));
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Signatures = 64
    }

    public class Signature : Java.Lang.Object
    {
        readonly byte[] _bytes;
        internal Signature(byte[] bytes) { _bytes = bytes; }
        public byte[] ToByteArray() => (byte[])_bytes.Clone();
    }

    public class PackageInfo : Java.Lang.Object
    {
        public Signature[] Signatures { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        static string _package;

        internal static string ManifestPackage => _package ??=
            (string)XDocument.Load(Path.Combine(Path.GetDirectoryName(StandIn.Device.App.Location), "AndroidManifest.xml")).Root.Attribute("package");

        // The signing certificate: made once per data folder and kept there, as an installed app keeps its signature.
        static byte[] Certificate()
        {
            var file = Path.Combine(StandIn.Device.DataDir, "signature.der");
            lock (typeof(PackageManager))
            {
                if (!File.Exists(file))
                {
                    using var rsa = RSA.Create(2048);
                    var req = new CertificateRequest("CN=" + ManifestPackage, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    using var cert = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(30));
                    Directory.CreateDirectory(StandIn.Device.DataDir);
                    File.WriteAllBytes(file, cert.RawData);
                }
                return File.ReadAllBytes(file);
            }
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != ManifestPackage)
                throw new NameNotFoundException(packageName);
            return new PackageInfo
            {
                Signatures = flags.HasFlag(PackageInfoFlags.Signatures) ? new[] { new Signature(Certificate()) } : null
            };
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string message) : base(message) { }
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;
        public float Density { get; set; } = 3f;
        public float ScaledDensity { get; set; } = 3f;
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Sp = 2
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) =>
            unit == ComplexUnitType.Px ? value : value * (unit == ComplexUnitType.Sp ? metrics.ScaledDensity : metrics.Density);
    }

    public static class Log
    {
        public static int Info(string tag, string msg)
        {
            Console.Error.WriteLine($"I/{tag}: {msg}");
            return 0;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
    }
}
