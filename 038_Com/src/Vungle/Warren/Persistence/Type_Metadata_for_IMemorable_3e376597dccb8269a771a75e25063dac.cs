#pragma warning disable 1591
using System;

namespace Com.Vungle.Warren.Persistence
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Memorable']"
	[global::Android.Runtime.Register ("com/vungle/warren/persistence/Memorable", "", "Com.Vungle.Warren.Persistence.IMemorableInvoker")]
	public partial interface IMemorable : global::Android.Runtime.IJavaObject, IDisposable
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Memorable']/method[@name='getId' and count(parameter)=0]"
		[global::Android.Runtime.Register ("getId", "()Ljava/lang/String;", "GetGetIdHandler:Com.Vungle.Warren.Persistence.IMemorableInvoker, JaldaNo.1.4-Android")]
		string? Id { get; }

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Memorable']/method[@name='toByteArray' and count(parameter)=0]"
		[global::Android.Runtime.Register ("toByteArray", "()[B", "GetToByteArrayHandler:Com.Vungle.Warren.Persistence.IMemorableInvoker, JaldaNo.1.4-Android")]
		byte[]? ToByteArray ();

	}
}
