// Stand-in for the Unity engine: the Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJNI).
// There is no Java virtual machine here, as on any platform but a device: creating a Java object
// throws, and the raw JNI calls fail (AttachCurrentThread returns an error, references are null).
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public sealed class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message)
		{
		}
	}

	public class AndroidJavaObject : IDisposable
	{
		internal AndroidJavaObject()
		{
		}

		public AndroidJavaObject(string className, params object[] args)
		{
			throw Unavailable(className);
		}

		internal static AndroidJavaException Unavailable(string className)
		{
			return new AndroidJavaException("No Java virtual machine here: cannot use " + className + " off an Android device.");
		}

		public void Call(string methodName, params object[] args) { throw Unavailable(methodName); }
		public T Call<T>(string methodName, params object[] args) { throw Unavailable(methodName); }
		public void CallStatic(string methodName, params object[] args) { throw Unavailable(methodName); }
		public T CallStatic<T>(string methodName, params object[] args) { throw Unavailable(methodName); }
		public T GetStatic<T>(string fieldName) { throw Unavailable(fieldName); }

		/// <summary>
		/// Disposing does nothing in this stub; Unity's AndroidJavaObject releases its Java
		/// reference here.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
		{
			throw Unavailable(className);
		}
	}

	[StructLayout(LayoutKind.Explicit)]
	public struct jvalue
	{
		[FieldOffset(0)] public bool z;
		[FieldOffset(0)] public sbyte b;
		[FieldOffset(0)] public char c;
		[FieldOffset(0)] public short s;
		[FieldOffset(0)] public int i;
		[FieldOffset(0)] public long j;
		[FieldOffset(0)] public float f;
		[FieldOffset(0)] public double d;
		[FieldOffset(0)] public IntPtr l;
	}

	public static class AndroidJNI
	{
		// JNI_ERR: no virtual machine to attach to.
		public static int AttachCurrentThread() { return -1; }
		public static int DetachCurrentThread() { return -1; }

		public static IntPtr FindClass(string name) { return IntPtr.Zero; }
		public static IntPtr GetMethodID(IntPtr clazz, string name, string sig) { return IntPtr.Zero; }
		public static IntPtr NewGlobalRef(IntPtr obj) { return IntPtr.Zero; }
		public static void DeleteGlobalRef(IntPtr obj) { }
		public static void DeleteLocalRef(IntPtr obj) { }
		public static IntPtr NewStringUTF(string bytes) { return IntPtr.Zero; }
		public static IntPtr NewObject(IntPtr clazz, IntPtr methodID, jvalue[] args) { return IntPtr.Zero; }
		public static void CallVoidMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { }
		public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { return IntPtr.Zero; }
		public static string CallStringMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { return null; }
		public static IntPtr ExceptionOccurred() { return IntPtr.Zero; }
		public static void ExceptionClear() { }
		public static IntPtr[] FromObjectArray(IntPtr array) { return new IntPtr[0]; }
	}

	public static class AndroidJNIHelper
	{
		// No Java array to read: nothing comes back.
		public static ArrayType ConvertFromJNIArray<ArrayType>(IntPtr array) { return default(ArrayType); }
	}
}
