using System;
using System.Linq;
using Android.Runtime;

namespace Java.Interop {
	/// <summary>
	/// Provides the type registrations for all known <c>[JniTypeSignature]</c> types.
	/// </summary>
	/// <remarks>
	/// <para>
	/// <c>__TypeRegistrations</c> provides the outer component in registering Android/Java type
	/// mappings with the runtime.
	/// </para>
	/// <para>
	/// Third-party code SHOULD NOT attempt to use <c>__TypeRegistrations</c>.
	/// Third-party code SHOULD use [assembly:Android.Runtime.JavaPackageAttribute] or
	/// [Android.Runtime.Register] to provide type mappings for their Java types.
	/// </para>
	/// </remarks>
	class __TypeRegistrations {
		static string[] package_com_facebook_mappings = null;
		static string[] package_com_facebook_ppml_receiver_mappings = null;
		public static void RegisterPackages ()
		{
			// The package names and converters are matched by position, so both arrays must stay
			// in the same order.
			TypeManager.RegisterPackages (new[]{ "com/facebook", "com/facebook/ppml/receiver" }, new System.Converter<string, Type>[]{ lookup_com_facebook_package, lookup_com_facebook_ppml_receiver_package });
		}

		static Type Lookup (string[] mappings, string javaType)
		{
			var managedType = TypeManager.LookupTypeMapping (mappings, javaType);
			// A Java type with no entry in the table yields null rather than an exception.
			if (managedType == null) return null;
			// Type.GetType also returns null if the mapped managed name cannot be loaded.
			return Type.GetType (managedType);
		}

		static Type lookup_com_facebook_package (string klass)
		{
			// The table is built on the first lookup for this package and reused afterwards.
			if (package_com_facebook_mappings == null) {
				// Each entry is "java/ClassName:Managed.TypeName", with nested Java classes
				// written using '$'.
				package_com_facebook_mappings = new [] {
					"com/facebook/CallbackManager$ActivityResultParameters:Com.Facebook.CallbackManagerActivityResultParameters",
					"com/facebook/CallbackManager$Factory:Com.Facebook.CallbackManagerFactory",
				};
			}
			return Lookup (package_com_facebook_mappings, klass);
		}

		static Type lookup_com_facebook_ppml_receiver_package (string klass)
		{
			if (package_com_facebook_ppml_receiver_mappings == null) {
				package_com_facebook_ppml_receiver_mappings = new [] {
					"com/facebook/ppml/receiver/IReceiverService$Default:Com.Facebook.Ppml.Receiver.ReceiverServiceDefault",
					"com/facebook/ppml/receiver/IReceiverService$Stub:Com.Facebook.Ppml.Receiver.ReceiverServiceStub",
				};
			}
			return Lookup (package_com_facebook_ppml_receiver_mappings, klass);
		}
	}
}
