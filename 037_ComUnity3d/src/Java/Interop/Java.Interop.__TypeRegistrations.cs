/*
 * Registers Java package-to-type lookups with TypeManager; both arrays here are empty, so nothing
 * is registered.
 */
using System;

using Android.Runtime;

namespace Java.Interop {
	internal class __TypeRegistrations {
		public static void RegisterPackages ()
		{
			TypeManager.RegisterPackages (
					new string[] {
					},
					new Converter <string, global::System.Type>[] {
					}
			);
		}

		/// <summary>
		/// Returns null when no mapping is found, and otherwise resolves the mapped type name.
		/// </summary>
		static global::System.Type Lookup (string[] mappings, string javaType)
		{
			var t = TypeManager.LookupTypeMapping (mappings, javaType);
			return t == null ? null : global::System.Type.GetType (t);
		}
	}
}
