#pragma warning disable 1591
using System;

namespace Com.Zenteza.Warren.Tasks
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.zenteza.warren.tasks']/interface[@name='JobRunner']"
	[global::Android.Runtime.Register ("com/zenteza/warren/tasks/JobRunner", "", "Com.Zenteza.Warren.Tasks.IJobRunnerInvoker")]
	public partial interface IJobRunner : global::Android.Runtime.IJavaObject, IDisposable
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.zenteza.warren.tasks']/interface[@name='JobRunner']/method[@name='execute' and count(parameter)=1 and parameter[1][@type='com.zenteza.warren.tasks.JobInfo']]"
		[global::Android.Runtime.Register ("execute", "(Lcom/zenteza/warren/tasks/JobInfo;)V", "GetExecute_Lcom_zenteza_warren_tasks_JobInfo_Handler:Com.Zenteza.Warren.Tasks.IJobRunnerInvoker, JaldaNo.1.4-Android")]
		void Execute (global::Com.Zenteza.Warren.Tasks.JobInfo? p0);

	}
}
