#pragma warning disable 1591
using System;

namespace Com.Vungle.Warren.Tasks
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.vungle.warren.tasks']/interface[@name='Job']"
	[global::Android.Runtime.Register ("com/vungle/warren/tasks/Job", "", "Com.Vungle.Warren.Tasks.IJobInvoker")]
	public partial interface IJob : global::Android.Runtime.IJavaObject, IDisposable
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.tasks']/interface[@name='Job']/method[@name='onRunJob' and count(parameter)=2 and parameter[1][@type='android.os.Bundle'] and parameter[2][@type='com.vungle.warren.tasks.JobRunner']]"
		[global::Android.Runtime.Register ("onRunJob", "(Landroid/os/Bundle;Lcom/vungle/warren/tasks/JobRunner;)I", "GetOnRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_Handler:Com.Vungle.Warren.Tasks.IJobInvoker, JaldaNo.1.4-Android")]
		int OnRunJob (global::Android.OS.Bundle? p0, global::Com.Vungle.Warren.Tasks.IJobRunner? p1);

	}
}
