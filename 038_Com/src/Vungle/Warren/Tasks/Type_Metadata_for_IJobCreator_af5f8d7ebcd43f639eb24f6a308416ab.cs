#pragma warning disable 1591
using System;

namespace Com.Vungle.Warren.Tasks
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.vungle.warren.tasks']/interface[@name='JobCreator']"
	[global::Android.Runtime.Register ("com/vungle/warren/tasks/JobCreator", "", "Com.Vungle.Warren.Tasks.IJobCreatorInvoker")]
	public partial interface IJobCreator : global::Android.Runtime.IJavaObject, IDisposable
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.tasks']/interface[@name='JobCreator']/method[@name='create' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("create", "(Ljava/lang/String;)Lcom/vungle/warren/tasks/Job;", "GetCreate_Ljava_lang_String_Handler:Com.Vungle.Warren.Tasks.IJobCreatorInvoker, JaldaNo.1.4-Android")]
		global::Com.Vungle.Warren.Tasks.IJob? Create (string? p0);

	}
}
