#pragma warning disable 1591
using System;

namespace Com.Vungle.Warren.Persistence
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Persistor.MigrationCallback']"
	[global::Android.Runtime.Register ("com/vungle/warren/persistence/Persistor$MigrationCallback", "", "Com.Vungle.Warren.Persistence.IPersistorMigrationCallbackInvoker")]
	public partial interface IPersistorMigrationCallback : global::Android.Runtime.IJavaObject, IDisposable
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Persistor.MigrationCallback']/method[@name='onDowngrade' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='int']]"
		[global::Android.Runtime.Register ("onDowngrade", "(II)V", "GetOnDowngrade_IIHandler:Com.Vungle.Warren.Persistence.IPersistorMigrationCallbackInvoker, JaldaNo.1.4-Android")]
		void OnDowngrade (int p0, int p1);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Persistor.MigrationCallback']/method[@name='onUpgrade' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='int']]"
		[global::Android.Runtime.Register ("onUpgrade", "(II)V", "GetOnUpgrade_IIHandler:Com.Vungle.Warren.Persistence.IPersistorMigrationCallbackInvoker, JaldaNo.1.4-Android")]
		void OnUpgrade (int p0, int p1);

	}
}
