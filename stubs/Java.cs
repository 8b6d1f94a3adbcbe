// Stand-in: the Java.* namespaces of Xamarin.Android (Java.Lang, Java.Util, Java.IO), on .NET and the disk.
using System;
using System.IO;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
        /// <summary>
        /// Does nothing, where Xamarin.Android releases the object's Java peer.
        /// </summary>
        public void Dispose() { }
    }

    public class String : Object
    {
        readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() => value;
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message = null) : base(message) { }
    }

    public class IllegalArgumentException : Throwable
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class Class : Object
    {
        public string Name { get; private set; }

        /// <summary>The Java name of a managed type: its full name.</summary>
        public static Class FromType(Type type) => new Class { Name = type.FullName };
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.Now.ToUnixTimeMilliseconds();
    }
}

namespace Java.Util
{
    public class Random : Java.Lang.Object
    {
        readonly System.Random random = new System.Random();
        /// <summary>
        /// The upper bound is exclusive, so this never returns int.MaxValue, whereas Java's nextInt
        /// can return any int.
        /// </summary>
        public int NextInt() => random.Next(int.MinValue, int.MaxValue);
    }

    public class UnknownFormatConversionException : Java.Lang.Throwable
    {
        public UnknownFormatConversionException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public File(string parent, string child) { Path = System.IO.Path.Combine(parent ?? "/", child); }
        public File(File parent, string child) : this(parent.Path, child) { }

        public string Path { get; }
        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);
        /// <summary>
        /// Only files are deleted; Java's File.delete also removes an empty directory.
        /// </summary>
        public bool Delete()
        {
            if (!System.IO.File.Exists(Path)) return false;
            System.IO.File.Delete(Path);
            return true;
        }

        /// <summary>Makes only the last folder; false where it exists or its parent does not.</summary>
        public bool Mkdir()
        {
            if (Exists() || !Directory.Exists(System.IO.Path.GetDirectoryName(Path))) return false;
            Directory.CreateDirectory(Path);
            return true;
        }

        public override string ToString() => Path;
    }

    public class FileOutputStream : Java.Lang.Object
    {
        readonly FileStream stream;
        public FileOutputStream(File file) { stream = new FileStream(file.Path, FileMode.Create); }
        public void Write(byte[] data) => stream.Write(data, 0, data.Length);
        public void Flush() => stream.Flush();
        public void Close() => stream.Close();
    }
}
