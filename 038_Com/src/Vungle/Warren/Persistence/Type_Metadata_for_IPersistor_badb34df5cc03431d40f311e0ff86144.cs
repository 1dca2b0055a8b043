#pragma warning disable 1591
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Runtime;
using Java.Interop;

namespace Com.Vungle.Warren.Persistence
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Persistor']"
	[Register ("com/vungle/warren/persistence/Persistor", "", "Com.Vungle.Warren.Persistence.IPersistorInvoker")]
	public partial interface IPersistor : IJavaObject, IDisposable
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Persistor']/method[@name='clearCache' and count(parameter)=0]"
		[Register ("clearCache", "()V", "GetClearCacheHandler:Com.Vungle.Warren.Persistence.IPersistorInvoker, JaldaNo.1.4-Android")]
		void ClearCache ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Persistor']/method[@name='delete' and count(parameter)=1 and parameter[1][@type='com.vungle.warren.persistence.Memorable']]"
		[Register ("delete", "(Lcom/vungle/warren/persistence/Memorable;)Z", "GetDelete_Lcom_vungle_warren_persistence_Memorable_Handler:Com.Vungle.Warren.Persistence.IPersistorInvoker, JaldaNo.1.4-Android")]
		bool Delete (global::Com.Vungle.Warren.Persistence.IMemorable? p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Persistor']/method[@name='extractAll' and count(parameter)=1 and parameter[1][@type='java.lang.Class&lt;T&gt;']]"
		[Register ("extractAll", "(Ljava/lang/Class;)Ljava/util/List;", "GetExtractAll_Ljava_lang_Class_Handler:Com.Vungle.Warren.Persistence.IPersistorInvoker, JaldaNo.1.4-Android")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"T extends com.vungle.warren.persistence.Memorable"})]
		IList ExtractAll (global::Java.Lang.Class? p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Persistor']/method[@name='extractFrom' and count(parameter)=2 and parameter[1][@type='java.io.File'] and parameter[2][@type='java.lang.Class&lt;T&gt;']]"
		[Register ("extractFrom", "(Ljava/io/File;Ljava/lang/Class;)Lcom/vungle/warren/persistence/Memorable;", "GetExtractFrom_Ljava_io_File_Ljava_lang_Class_Handler:Com.Vungle.Warren.Persistence.IPersistorInvoker, JaldaNo.1.4-Android")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"T extends com.vungle.warren.persistence.Memorable"})]
		Java.Lang.Object? ExtractFrom (global::Java.IO.File? p0, global::Java.Lang.Class? p1);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Persistor']/method[@name='find' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.Class&lt;T&gt;']]"
		[Register ("find", "(Ljava/lang/String;Ljava/lang/Class;)Lcom/vungle/warren/persistence/Memorable;", "GetFind_Ljava_lang_String_Ljava_lang_Class_Handler:Com.Vungle.Warren.Persistence.IPersistorInvoker, JaldaNo.1.4-Android")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"T extends com.vungle.warren.persistence.Memorable"})]
		Java.Lang.Object? Find (string? p0, global::Java.Lang.Class? p1);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Persistor']/method[@name='findAll' and count(parameter)=2 and parameter[1][@type='java.util.Set&lt;java.lang.String&gt;'] and parameter[2][@type='java.lang.Class&lt;T&gt;']]"
		[Register ("findAll", "(Ljava/util/Set;Ljava/lang/Class;)Ljava/util/List;", "GetFindAll_Ljava_util_Set_Ljava_lang_Class_Handler:Com.Vungle.Warren.Persistence.IPersistorInvoker, JaldaNo.1.4-Android")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"T extends com.vungle.warren.persistence.Memorable"})]
		IList FindAll (ICollection<string?>? p0, global::Java.Lang.Class? p1);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Persistor']/method[@name='getStorageDirectory' and count(parameter)=0]"
		[Register ("getStorageDirectory", "()Ljava/io/File;", "GetGetStorageDirectoryHandler:Com.Vungle.Warren.Persistence.IPersistorInvoker, JaldaNo.1.4-Android")]
		global::Java.IO.File? StorageDirectory { get; }

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Persistor']/method[@name='init' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='com.vungle.warren.persistence.Persistor.MigrationCallback']]"
		[Register ("init", "(ILcom/vungle/warren/persistence/Persistor$MigrationCallback;)V", "GetInit_ILcom_vungle_warren_persistence_Persistor_MigrationCallback_Handler:Com.Vungle.Warren.Persistence.IPersistorInvoker, JaldaNo.1.4-Android")]
		void Init (int p0, global::Com.Vungle.Warren.Persistence.IPersistorMigrationCallback? p1);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Persistor']/method[@name='migrateData' and count(parameter)=4 and parameter[1][@type='int'] and parameter[2][@type='int'] and parameter[3][@type='java.lang.Class&lt;T&gt;'] and parameter[4][@type='com.vungle.warren.persistence.Persistor.Transformation&lt;T&gt;']]"
		[Register ("migrateData", "(IILjava/lang/Class;Lcom/vungle/warren/persistence/Persistor$Transformation;)V", "GetMigrateData_IILjava_lang_Class_Lcom_vungle_warren_persistence_Persistor_Transformation_Handler:Com.Vungle.Warren.Persistence.IPersistorInvoker, JaldaNo.1.4-Android")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"T extends com.vungle.warren.persistence.Memorable"})]
		void MigrateData (int p0, int p1, global::Java.Lang.Class? p2, global::Com.Vungle.Warren.Persistence.IPersistorTransformation? p3);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Persistor']/method[@name='save' and count(parameter)=1 and parameter[1][@type='com.vungle.warren.persistence.Memorable']]"
		[Register ("save", "(Lcom/vungle/warren/persistence/Memorable;)Z", "GetSave_Lcom_vungle_warren_persistence_Memorable_Handler:Com.Vungle.Warren.Persistence.IPersistorInvoker, JaldaNo.1.4-Android")]
		bool Save (global::Com.Vungle.Warren.Persistence.IMemorable? p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Persistor']/method[@name='save' and count(parameter)=1 and parameter[1][@type='java.util.List&lt;com.vungle.warren.persistence.Memorable&gt;']]"
		[Register ("save", "(Ljava/util/List;)Z", "GetSave_Ljava_util_List_Handler:Com.Vungle.Warren.Persistence.IPersistorInvoker, JaldaNo.1.4-Android")]
		bool Save (IList<global::Com.Vungle.Warren.Persistence.IMemorable?>? p0);

	}
}
