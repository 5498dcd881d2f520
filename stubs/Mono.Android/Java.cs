// Stands in for the Android platform (Java interop of the .NET for Android bindings), which cannot run here.
using System;

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject
    {
        readonly string text;

        public Object()
        {
        }

        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        Object(string value)
        {
            text = value;
        }

        /// <summary>
        /// The handle is always zero and no Java peer stands behind the object, unlike the Android
        /// bindings, where it is the JNI reference to one.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;

        public static implicit operator Object(string value) => value == null ? null : new Object(value);

        public static explicit operator string(Object value) => value?.text;

        public override string ToString() => text ?? base.ToString();

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }

        public bool Exists() => System.IO.File.Exists(AbsolutePath) || System.IO.Directory.Exists(AbsolutePath);
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
    }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            // A plain C# cast that throws when the object is not already a TResult, whereas the
            // bindings check the Java type and may wrap it anew.
            return instance == null ? null : (TResult)instance;
        }
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

// Namespaces that the app imports without using a type of them.
namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            return true;
        }
    }

    public enum HideSoftInputFlags
    {
        None = 0,
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
    }
}

namespace Android.Text.Method
{
    public interface ITransformationMethod
    {
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }
}
