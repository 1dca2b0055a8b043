#pragma warning disable 1591
using System;

namespace Com.Vungle.Warren.Tasks
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.vungle.warren.tasks']/interface[@name='JobRunner']"
	[global::Android.Runtime.Register ("com/vungle/warren/tasks/JobRunner", "", "Com.Vungle.Warren.Tasks.IJobRunnerInvoker")]
	public partial interface IJobRunner : global::Android.Runtime.IJavaObject, IDisposable
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.tasks']/interface[@name='JobRunner']/method[@name='execute' and count(parameter)=1 and parameter[1][@type='com.vungle.warren.tasks.JobInfo']]"
		[global::Android.Runtime.Register ("execute", "(Lcom/vungle/warren/tasks/JobInfo;)V", "GetExecute_Lcom_vungle_warren_tasks_JobInfo_Handler:Com.Vungle.Warren.Tasks.IJobRunnerInvoker, JaldaNo.1.4-Android")]
		void Execute (global::Com.Vungle.Warren.Tasks.JobInfo? p0);

	}
}
