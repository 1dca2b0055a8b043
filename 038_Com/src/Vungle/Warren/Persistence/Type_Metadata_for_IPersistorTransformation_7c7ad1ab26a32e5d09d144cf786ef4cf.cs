#pragma warning disable 1591
using System;

namespace Com.Vungle.Warren.Persistence
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Persistor.Transformation']"
	[global::Android.Runtime.Register ("com/vungle/warren/persistence/Persistor$Transformation", "", "Com.Vungle.Warren.Persistence.IPersistorTransformationInvoker")]
	[global::Java.Interop.JavaTypeParameters (new string [] {"T"})]
	public partial interface IPersistorTransformation : global::Android.Runtime.IJavaObject, IDisposable
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Persistor.Transformation']/method[@name='transform' and count(parameter)=3 and parameter[1][@type='int'] and parameter[2][@type='int'] and parameter[3][@type='byte[]']]"
		[global::Android.Runtime.Register ("transform", "(II[B)Ljava/lang/Object;", "GetTransform_IIarrayBHandler:Com.Vungle.Warren.Persistence.IPersistorTransformationInvoker, JaldaNo.1.4-Android")]
		Java.Lang.Object? Transform (int p0, int p1, byte[]? p2);

	}
}
