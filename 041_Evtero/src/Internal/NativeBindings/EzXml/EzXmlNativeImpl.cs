/*
 * Binds functions of the native libezXml.so library through P/Invoke and exposes some of them as
 * overrides of the EzXmlNative base class, so callers reach them through the base type rather than
 * the externs. Each override forwards its arguments unchanged, except that byte-array names and
 * values are first copied into pinned arrays so the address handed to native code stays fixed
 * after the call. String parameters marked LPStr are converted to temporary null-terminated byte
 * strings that exist only for the duration of the call.
 */
using System;
using System.Runtime.InteropServices;
using Evtero.Xml;

namespace Evtero.Internal.NativeBindings.EzXml
{
	public class EzXmlNativeImpl : EzXmlNative
	{
		/// <summary>
		/// Every extern below loads from this one library name, which the runtime resolves on the
		/// first call of any of them, not when the class is constructed.
		/// </summary>
		const string libPath = "libezXml.so";
		 
		[DllImport(libPath, CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe EzxmlNode* ezxml_parse_str(
		    byte* s,
		    uint len);
		[DllImport(libPath, CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe EzxmlNode* ezxml_child(
		    EzxmlNode* xml,
		    [MarshalAs(UnmanagedType.LPStr),In]string name);
		[DllImport(libPath, CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe EzxmlNode* ezxml_idx(
		    EzxmlNode* xml,
		    int idx);
		/// <summary>
		/// Declared as IntPtr rather than string because a string return makes the .NET marshaller
		/// free the native buffer after copying it; IntPtr leaves that memory untouched for the
		/// caller to read.
		/// </summary>
		[DllImport(libPath, CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe IntPtr ezxml_attr(
		    EzxmlNode* xml,
		    [MarshalAs(UnmanagedType.LPStr),In]string attr);
		[DllImport(libPath, CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe char* ezxml_toxml(
		    EzxmlNode* xml);
		[DllImport(libPath, CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe char** ezxml_pi(
		    EzxmlNode* xml,
		    [MarshalAs(UnmanagedType.LPStr),In]string target);
		[DllImport(libPath, CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe void ezxml_free(
		    EzxmlNode* xml);
		[DllImport(libPath, CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe char* ezxml_error(
		    EzxmlNode* xml);
		/// <summary>
		/// A byte[] marshalled In as LPArray is passed as a pointer to the array's own memory, so
		/// the pointer native code receives is the address of whatever array is supplied here.
		/// </summary>
		[DllImport(libPath, CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe EzxmlNode* ezxml_new(
		    [MarshalAs(UnmanagedType.LPArray),In]byte[] name);
		[DllImport(libPath, CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe EzxmlNode* ezxml_add_child(
		    EzxmlNode* xml,
		    [MarshalAs(UnmanagedType.LPStr),In]string name,
		    uint off);
		[DllImport(libPath, CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe EzxmlNode* ezxml_set_txt(
		    EzxmlNode* xml,
		    [MarshalAs(UnmanagedType.LPStr),In]string txt);
		[DllImport(libPath, CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe EzxmlNode* ezxml_set_attr(
		    EzxmlNode* xml,
		    [MarshalAs(UnmanagedType.LPArray),In]byte[] name,
		    [MarshalAs(UnmanagedType.LPArray),In]byte[] value);
		[DllImport(libPath, CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe EzxmlNode* ezxml_set_flag(
		    EzxmlNode* xml,
		    short flag);
		[DllImport(libPath, CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe EzxmlNode* ezxml_cut(
		    EzxmlNode* xml);
		[DllImport(libPath, CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe EzxmlNode* ezxml_insert(
		    EzxmlNode* xml,
		    EzxmlNode* dest,
		    uint off);
		/// <summary>
		/// These IntPtr overloads differ from the earlier ones only in the width of the length or
		/// offset argument; C# picks the overload from the argument's static type, so a uint
		/// argument binds to the earlier declaration and an IntPtr argument binds here.
		/// </summary>
		[DllImport(libPath, CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe EzxmlNode* ezxml_parse_str(
		    IntPtr s,
		    IntPtr len);
		[DllImport(libPath, CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe EzxmlNode* ezxml_add_child(
		    EzxmlNode* xml,
		    [MarshalAs(UnmanagedType.LPStr),In]string name,
		    IntPtr off);
		[DllImport(libPath, CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe EzxmlNode* ezxml_insert(
		    EzxmlNode* xml,
		    EzxmlNode* dest,
		    IntPtr off);








		// Shim Methods

		public override unsafe EzxmlNode* EzxmlParseStr(byte* s, uint len)
		{
			return ezxml_parse_str(s, len);
		}

		public override unsafe void EzxmlFree(EzxmlNode* xml)
		{
			ezxml_free(xml);
		}

		public override unsafe EzxmlNode* EzxmlChild(EzxmlNode* xml, string name)
		{
			return ezxml_child(xml, name);
		}

		public override unsafe EzxmlNode* EzxmlNew(byte[] name)
		{
			// Native code receives a pinned copy of name, so the caller can reuse or change its
			// own array after this returns.
			return ezxml_new(Pinned(name));
		}

		/// <summary>
		/// ezxml keeps the passed name and value pointers in the tree without copying them, so
		/// hand it a copy that stays pinned and is never moved.
		/// </summary>
		private static byte[] Pinned(byte[] data)
		{
			// A null array passes straight through, and the extern then receives a null pointer.
			if (data == null) return null;
			// Cloning means later writes to the caller's array cannot change the bytes native code
			// sees.
			byte[] copy = (byte[])data.Clone();
			// Pinning stops the garbage collector from moving the copy, so the address passed to
			// native code stays valid after the call returns.
			GCHandle.Alloc(copy, GCHandleType.Pinned);
			return copy;
		}

		public override unsafe IntPtr EzxmlAttr(EzxmlNode* xml, string attr)
		{
			return ezxml_attr(xml, attr);
		}

		public override unsafe EzxmlNode* EzxmlCut(EzxmlNode* xml)
		{
			return ezxml_cut(xml);
		}

		/// <summary>
		/// off is typed uint, so this binds to the uint overload of ezxml_insert rather than the
		/// IntPtr one.
		/// </summary>
		public override unsafe EzxmlNode* EzxmlInsert(EzxmlNode* xml, EzxmlNode* dest, uint off)
		{
			return ezxml_insert(xml, dest, off);
		}

		public override unsafe EzxmlNode* EzxmlSetAttr(EzxmlNode* xml, byte[] name, byte[] value)
		{
			// name and value each get their own pinned copy, and either one may be null.
			return ezxml_set_attr(xml, Pinned(name), Pinned(value));
		}
	}
}
