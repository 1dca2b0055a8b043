#pragma warning disable 1591
using System;

namespace Com.Zenteza.Warren.Tasks
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.zenteza.warren.tasks']/interface[@name='JobCreator']"
	[global::Android.Runtime.Register ("com/zenteza/warren/tasks/JobCreator", "", "Com.Zenteza.Warren.Tasks.IJobCreatorInvoker")]
	public partial interface IJobCreator : global::Android.Runtime.IJavaObject, IDisposable
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.zenteza.warren.tasks']/interface[@name='JobCreator']/method[@name='create' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("create", "(Ljava/lang/String;)Lcom/zenteza/warren/tasks/Job;", "GetCreate_Ljava_lang_String_Handler:Com.Zenteza.Warren.Tasks.IJobCreatorInvoker, JaldaNo.1.4-Android")]
		global::Com.Zenteza.Warren.Tasks.IJob? Create (string? p0);

	}
}
