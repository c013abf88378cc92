// Stand-in for the Java interop types of Xamarin.Android (Java.Lang.Object, String, Class, SecurityException).
using System;
using System.Threading;

namespace Java.Lang
{
    /// <summary>Base of the wrapped Java objects: a non-zero Handle until disposed.</summary>
    public class Object : IDisposable
    {
        private static long lastHandle;
        private IntPtr handle = new IntPtr(Interlocked.Increment(ref lastHandle));

        public IntPtr Handle => handle;

        public Class Class => new Class(GetType());

        public void Dispose()
        {
            Dispose(true);
            handle = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public sealed class Class : Object
    {
        internal Class(Type type)
        {
            Type = type;
        }

        internal Type Type { get; }

        public string Name => Type.FullName;

        public override string ToString() => "class " + Name;
    }

    public sealed class String : Object
    {
        private readonly string value;

        public String()
        {
            value = "";
        }

        public String(string value)
        {
            this.value = value ?? "";
        }

        public override string ToString() => value;
    }

    public class SecurityException : System.Exception
    {
        public SecurityException()
        {
        }

        public SecurityException(string message) : base(message)
        {
        }
    }
}

namespace Java.Util.Concurrent.Atomic
{
    /// <summary>Only the namespace is imported by the app; this marks it.</summary>
    internal static class AtomicNamespace
    {
    }
}
