#pragma warning disable 1591

using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Facebook.Appevents.Cloudbridge {
	[Register ("com/facebook/appevents/cloudbridge/ConversionsAPIUserAndAppDataField", DoNotGenerateAcw=true)]
	public sealed class ConversionsAPIUserAndAppDataField : Java.Lang.Enum {
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='ConversionsAPIUserAndAppDataField']/field[@name='ADV_TE']"
		[Register ("ADV_TE")]
		public static Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField AdvTe {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField>(_members.StaticFields.GetObjectValue ("ADV_TE.Lcom/facebook/appevents/cloudbridge/ConversionsAPIUserAndAppDataField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='ConversionsAPIUserAndAppDataField']/field[@name='ANON_ID']"
		[Register ("ANON_ID")]
		public static Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField AnonId {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField>(_members.StaticFields.GetObjectValue ("ANON_ID.Lcom/facebook/appevents/cloudbridge/ConversionsAPIUserAndAppDataField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='ConversionsAPIUserAndAppDataField']/field[@name='APP_TE']"
		[Register ("APP_TE")]
		public static Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField AppTe {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField>(_members.StaticFields.GetObjectValue ("APP_TE.Lcom/facebook/appevents/cloudbridge/ConversionsAPIUserAndAppDataField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='ConversionsAPIUserAndAppDataField']/field[@name='CONSIDER_VIEWS']"
		[Register ("CONSIDER_VIEWS")]
		public static Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField ConsiderViews {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField>(_members.StaticFields.GetObjectValue ("CONSIDER_VIEWS.Lcom/facebook/appevents/cloudbridge/ConversionsAPIUserAndAppDataField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='ConversionsAPIUserAndAppDataField']/field[@name='DEVICE_TOKEN']"
		[Register ("DEVICE_TOKEN")]
		public static Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField DeviceToken {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField>(_members.StaticFields.GetObjectValue ("DEVICE_TOKEN.Lcom/facebook/appevents/cloudbridge/ConversionsAPIUserAndAppDataField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='ConversionsAPIUserAndAppDataField']/field[@name='EXT_INFO']"
		[Register ("EXT_INFO")]
		public static Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField ExtInfo {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField>(_members.StaticFields.GetObjectValue ("EXT_INFO.Lcom/facebook/appevents/cloudbridge/ConversionsAPIUserAndAppDataField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='ConversionsAPIUserAndAppDataField']/field[@name='FB_LOGIN_ID']"
		[Register ("FB_LOGIN_ID")]
		public static Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField FbLoginId {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField>(_members.StaticFields.GetObjectValue ("FB_LOGIN_ID.Lcom/facebook/appevents/cloudbridge/ConversionsAPIUserAndAppDataField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='ConversionsAPIUserAndAppDataField']/field[@name='INCLUDE_DWELL_DATA']"
		[Register ("INCLUDE_DWELL_DATA")]
		public static Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField IncludeDwellData {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField>(_members.StaticFields.GetObjectValue ("INCLUDE_DWELL_DATA.Lcom/facebook/appevents/cloudbridge/ConversionsAPIUserAndAppDataField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='ConversionsAPIUserAndAppDataField']/field[@name='INCLUDE_VIDEO_DATA']"
		[Register ("INCLUDE_VIDEO_DATA")]
		public static Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField IncludeVideoData {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField>(_members.StaticFields.GetObjectValue ("INCLUDE_VIDEO_DATA.Lcom/facebook/appevents/cloudbridge/ConversionsAPIUserAndAppDataField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='ConversionsAPIUserAndAppDataField']/field[@name='INSTALLER_PACKAGE']"
		[Register ("INSTALLER_PACKAGE")]
		public static Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField InstallerPackage {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField>(_members.StaticFields.GetObjectValue ("INSTALLER_PACKAGE.Lcom/facebook/appevents/cloudbridge/ConversionsAPIUserAndAppDataField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='ConversionsAPIUserAndAppDataField']/field[@name='INSTALL_REFERRER']"
		[Register ("INSTALL_REFERRER")]
		public static Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField InstallReferrer {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField>(_members.StaticFields.GetObjectValue ("INSTALL_REFERRER.Lcom/facebook/appevents/cloudbridge/ConversionsAPIUserAndAppDataField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='ConversionsAPIUserAndAppDataField']/field[@name='MAD_ID']"
		[Register ("MAD_ID")]
		public static Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField MadId {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField>(_members.StaticFields.GetObjectValue ("MAD_ID.Lcom/facebook/appevents/cloudbridge/ConversionsAPIUserAndAppDataField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='ConversionsAPIUserAndAppDataField']/field[@name='PAGE_ID']"
		[Register ("PAGE_ID")]
		public static Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField PageId {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField>(_members.StaticFields.GetObjectValue ("PAGE_ID.Lcom/facebook/appevents/cloudbridge/ConversionsAPIUserAndAppDataField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='ConversionsAPIUserAndAppDataField']/field[@name='PAGE_SCOPED_USER_ID']"
		[Register ("PAGE_SCOPED_USER_ID")]
		public static Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField PageScopedUserId {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField>(_members.StaticFields.GetObjectValue ("PAGE_SCOPED_USER_ID.Lcom/facebook/appevents/cloudbridge/ConversionsAPIUserAndAppDataField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='ConversionsAPIUserAndAppDataField']/field[@name='RECEIPT_DATA']"
		[Register ("RECEIPT_DATA")]
		public static Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField ReceiptData {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField>(_members.StaticFields.GetObjectValue ("RECEIPT_DATA.Lcom/facebook/appevents/cloudbridge/ConversionsAPIUserAndAppDataField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='ConversionsAPIUserAndAppDataField']/field[@name='URL_SCHEMES']"
		[Register ("URL_SCHEMES")]
		public static Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField UrlSchemes {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField>(_members.StaticFields.GetObjectValue ("URL_SCHEMES.Lcom/facebook/appevents/cloudbridge/ConversionsAPIUserAndAppDataField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='ConversionsAPIUserAndAppDataField']/field[@name='USER_DATA']"
		[Register ("USER_DATA")]
		public static Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField UserData {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField>(_members.StaticFields.GetObjectValue ("USER_DATA.Lcom/facebook/appevents/cloudbridge/ConversionsAPIUserAndAppDataField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/facebook/appevents/cloudbridge/ConversionsAPIUserAndAppDataField", typeof (ConversionsAPIUserAndAppDataField));

		internal static new IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		internal ConversionsAPIUserAndAppDataField (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='ConversionsAPIUserAndAppDataField']/method[@name='getRawValue' and count(parameter)=0]"
		public unsafe string RawValue {
			[Register ("getRawValue", "()Ljava/lang/String;", "")]
			get {
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod ("getRawValue.()Ljava/lang/String;", this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='ConversionsAPIUserAndAppDataField']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("valueOf", "(Ljava/lang/String;)Lcom/facebook/appevents/cloudbridge/ConversionsAPIUserAndAppDataField;", "")]
		public static unsafe Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField ValueOf (string value)
		{
			IntPtr native_value = JNIEnv.NewString (value);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_value);
				var __rm = _members.StaticMethods.InvokeObjectMethod ("valueOf.(Ljava/lang/String;)Lcom/facebook/appevents/cloudbridge/ConversionsAPIUserAndAppDataField;", __args);
				return global::Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField>(__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
			} finally {
				JNIEnv.DeleteLocalRef (native_value);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='ConversionsAPIUserAndAppDataField']/method[@name='values' and count(parameter)=0]"
		[Register ("values", "()[Lcom/facebook/appevents/cloudbridge/ConversionsAPIUserAndAppDataField;", "")]
		public static unsafe Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField[] Values ()
		{
			const string __id = "values.()[Lcom/facebook/appevents/cloudbridge/ConversionsAPIUserAndAppDataField;";
			var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
			return (Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (Com.Facebook.Appevents.Cloudbridge.ConversionsAPIUserAndAppDataField));
		}

	}
}
namespace Com.Facebook.Appevents.Cloudbridge {
	[Register ("com/facebook/appevents/cloudbridge/CustomEventField", DoNotGenerateAcw=true)]
	public sealed class CustomEventField : Java.Lang.Enum {
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='CustomEventField']/field[@name='AD_TYPE']"
		[Register ("AD_TYPE")]
		public static Com.Facebook.Appevents.Cloudbridge.CustomEventField AdType {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.CustomEventField>(_members.StaticFields.GetObjectValue ("AD_TYPE.Lcom/facebook/appevents/cloudbridge/CustomEventField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='CustomEventField']/field[@name='CONTENTS']"
		[Register ("CONTENTS")]
		public static Com.Facebook.Appevents.Cloudbridge.CustomEventField Contents {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.CustomEventField>(_members.StaticFields.GetObjectValue ("CONTENTS.Lcom/facebook/appevents/cloudbridge/CustomEventField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='CustomEventField']/field[@name='CONTENT_IDS']"
		[Register ("CONTENT_IDS")]
		public static Com.Facebook.Appevents.Cloudbridge.CustomEventField ContentIds {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.CustomEventField>(_members.StaticFields.GetObjectValue ("CONTENT_IDS.Lcom/facebook/appevents/cloudbridge/CustomEventField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='CustomEventField']/field[@name='CONTENT_TYPE']"
		[Register ("CONTENT_TYPE")]
		public static Com.Facebook.Appevents.Cloudbridge.CustomEventField ContentType {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.CustomEventField>(_members.StaticFields.GetObjectValue ("CONTENT_TYPE.Lcom/facebook/appevents/cloudbridge/CustomEventField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='CustomEventField']/field[@name='CURRENCY']"
		[Register ("CURRENCY")]
		public static Com.Facebook.Appevents.Cloudbridge.CustomEventField Currency {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.CustomEventField>(_members.StaticFields.GetObjectValue ("CURRENCY.Lcom/facebook/appevents/cloudbridge/CustomEventField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='CustomEventField']/field[@name='DESCRIPTION']"
		[Register ("DESCRIPTION")]
		public static Com.Facebook.Appevents.Cloudbridge.CustomEventField Description {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.CustomEventField>(_members.StaticFields.GetObjectValue ("DESCRIPTION.Lcom/facebook/appevents/cloudbridge/CustomEventField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='CustomEventField']/field[@name='EVENT_NAME']"
		[Register ("EVENT_NAME")]
		public static Com.Facebook.Appevents.Cloudbridge.CustomEventField EventName {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.CustomEventField>(_members.StaticFields.GetObjectValue ("EVENT_NAME.Lcom/facebook/appevents/cloudbridge/CustomEventField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='CustomEventField']/field[@name='EVENT_TIME']"
		[Register ("EVENT_TIME")]
		public static Com.Facebook.Appevents.Cloudbridge.CustomEventField EventTime {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.CustomEventField>(_members.StaticFields.GetObjectValue ("EVENT_TIME.Lcom/facebook/appevents/cloudbridge/CustomEventField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='CustomEventField']/field[@name='LEVEL']"
		[Register ("LEVEL")]
		public static Com.Facebook.Appevents.Cloudbridge.CustomEventField Level {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.CustomEventField>(_members.StaticFields.GetObjectValue ("LEVEL.Lcom/facebook/appevents/cloudbridge/CustomEventField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='CustomEventField']/field[@name='MAX_RATING_VALUE']"
		[Register ("MAX_RATING_VALUE")]
		public static Com.Facebook.Appevents.Cloudbridge.CustomEventField MaxRatingValue {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.CustomEventField>(_members.StaticFields.GetObjectValue ("MAX_RATING_VALUE.Lcom/facebook/appevents/cloudbridge/CustomEventField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='CustomEventField']/field[@name='NUM_ITEMS']"
		[Register ("NUM_ITEMS")]
		public static Com.Facebook.Appevents.Cloudbridge.CustomEventField NumItems {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.CustomEventField>(_members.StaticFields.GetObjectValue ("NUM_ITEMS.Lcom/facebook/appevents/cloudbridge/CustomEventField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='CustomEventField']/field[@name='ORDER_ID']"
		[Register ("ORDER_ID")]
		public static Com.Facebook.Appevents.Cloudbridge.CustomEventField OrderId {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.CustomEventField>(_members.StaticFields.GetObjectValue ("ORDER_ID.Lcom/facebook/appevents/cloudbridge/CustomEventField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='CustomEventField']/field[@name='PAYMENT_INFO_AVAILABLE']"
		[Register ("PAYMENT_INFO_AVAILABLE")]
		public static Com.Facebook.Appevents.Cloudbridge.CustomEventField PaymentInfoAvailable {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.CustomEventField>(_members.StaticFields.GetObjectValue ("PAYMENT_INFO_AVAILABLE.Lcom/facebook/appevents/cloudbridge/CustomEventField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='CustomEventField']/field[@name='REGISTRATION_METHOD']"
		[Register ("REGISTRATION_METHOD")]
		public static Com.Facebook.Appevents.Cloudbridge.CustomEventField RegistrationMethod {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.CustomEventField>(_members.StaticFields.GetObjectValue ("REGISTRATION_METHOD.Lcom/facebook/appevents/cloudbridge/CustomEventField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='CustomEventField']/field[@name='SEARCH_STRING']"
		[Register ("SEARCH_STRING")]
		public static Com.Facebook.Appevents.Cloudbridge.CustomEventField SearchString {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.CustomEventField>(_members.StaticFields.GetObjectValue ("SEARCH_STRING.Lcom/facebook/appevents/cloudbridge/CustomEventField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='CustomEventField']/field[@name='SUCCESS']"
		[Register ("SUCCESS")]
		public static Com.Facebook.Appevents.Cloudbridge.CustomEventField Success {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.CustomEventField>(_members.StaticFields.GetObjectValue ("SUCCESS.Lcom/facebook/appevents/cloudbridge/CustomEventField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='CustomEventField']/field[@name='VALUE_TO_SUM']"
		[Register ("VALUE_TO_SUM")]
		public static Com.Facebook.Appevents.Cloudbridge.CustomEventField ValueToSum {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.CustomEventField>(_members.StaticFields.GetObjectValue ("VALUE_TO_SUM.Lcom/facebook/appevents/cloudbridge/CustomEventField;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/facebook/appevents/cloudbridge/CustomEventField", typeof (CustomEventField));

		internal static new IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		internal CustomEventField (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='CustomEventField']/method[@name='getRawValue' and count(parameter)=0]"
		public unsafe string RawValue {
			[Register ("getRawValue", "()Ljava/lang/String;", "")]
			get {
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod ("getRawValue.()Ljava/lang/String;", this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='CustomEventField']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("valueOf", "(Ljava/lang/String;)Lcom/facebook/appevents/cloudbridge/CustomEventField;", "")]
		public static unsafe Com.Facebook.Appevents.Cloudbridge.CustomEventField ValueOf (string value)
		{
			IntPtr native_value = JNIEnv.NewString (value);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_value);
				var __rm = _members.StaticMethods.InvokeObjectMethod ("valueOf.(Ljava/lang/String;)Lcom/facebook/appevents/cloudbridge/CustomEventField;", __args);
				return global::Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.CustomEventField>(__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
			} finally {
				JNIEnv.DeleteLocalRef (native_value);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='CustomEventField']/method[@name='values' and count(parameter)=0]"
		[Register ("values", "()[Lcom/facebook/appevents/cloudbridge/CustomEventField;", "")]
		public static unsafe Com.Facebook.Appevents.Cloudbridge.CustomEventField[] Values ()
		{
			const string __id = "values.()[Lcom/facebook/appevents/cloudbridge/CustomEventField;";
			var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
			return (Com.Facebook.Appevents.Cloudbridge.CustomEventField[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (Com.Facebook.Appevents.Cloudbridge.CustomEventField));
		}

	}
}
namespace Com.Facebook.Appevents.Cloudbridge {
	[Register ("com/facebook/appevents/cloudbridge/OtherEventConstants", DoNotGenerateAcw=true)]
	public sealed class OtherEventConstants : Java.Lang.Enum {
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='OtherEventConstants']/field[@name='ACTION_SOURCE']"
		[Register ("ACTION_SOURCE")]
		public static Com.Facebook.Appevents.Cloudbridge.OtherEventConstants ActionSource {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.OtherEventConstants>(_members.StaticFields.GetObjectValue ("ACTION_SOURCE.Lcom/facebook/appevents/cloudbridge/OtherEventConstants;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='OtherEventConstants']/field[@name='APP']"
		[Register ("APP")]
		public static Com.Facebook.Appevents.Cloudbridge.OtherEventConstants App {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.OtherEventConstants>(_members.StaticFields.GetObjectValue ("APP.Lcom/facebook/appevents/cloudbridge/OtherEventConstants;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='OtherEventConstants']/field[@name='EVENT']"
		[Register ("EVENT")]
		public static Com.Facebook.Appevents.Cloudbridge.OtherEventConstants Event {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.OtherEventConstants>(_members.StaticFields.GetObjectValue ("EVENT.Lcom/facebook/appevents/cloudbridge/OtherEventConstants;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='OtherEventConstants']/field[@name='INSTALL_EVENT_TIME']"
		[Register ("INSTALL_EVENT_TIME")]
		public static Com.Facebook.Appevents.Cloudbridge.OtherEventConstants InstallEventTime {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.OtherEventConstants>(_members.StaticFields.GetObjectValue ("INSTALL_EVENT_TIME.Lcom/facebook/appevents/cloudbridge/OtherEventConstants;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='OtherEventConstants']/field[@name='MOBILE_APP_INSTALL']"
		[Register ("MOBILE_APP_INSTALL")]
		public static Com.Facebook.Appevents.Cloudbridge.OtherEventConstants MobileAppInstall {
			get {
				return Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.OtherEventConstants>(_members.StaticFields.GetObjectValue ("MOBILE_APP_INSTALL.Lcom/facebook/appevents/cloudbridge/OtherEventConstants;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/facebook/appevents/cloudbridge/OtherEventConstants", typeof (OtherEventConstants));

		internal static new IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		internal OtherEventConstants (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='OtherEventConstants']/method[@name='getRawValue' and count(parameter)=0]"
		public unsafe string RawValue {
			[Register ("getRawValue", "()Ljava/lang/String;", "")]
			get {
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod ("getRawValue.()Ljava/lang/String;", this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='OtherEventConstants']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("valueOf", "(Ljava/lang/String;)Lcom/facebook/appevents/cloudbridge/OtherEventConstants;", "")]
		public static unsafe Com.Facebook.Appevents.Cloudbridge.OtherEventConstants ValueOf (string value)
		{
			IntPtr native_value = JNIEnv.NewString (value);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_value);
				var __rm = _members.StaticMethods.InvokeObjectMethod ("valueOf.(Ljava/lang/String;)Lcom/facebook/appevents/cloudbridge/OtherEventConstants;", __args);
				return global::Java.Lang.Object.GetObject<Com.Facebook.Appevents.Cloudbridge.OtherEventConstants>(__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
			} finally {
				JNIEnv.DeleteLocalRef (native_value);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.appevents.cloudbridge']/class[@name='OtherEventConstants']/method[@name='values' and count(parameter)=0]"
		[Register ("values", "()[Lcom/facebook/appevents/cloudbridge/OtherEventConstants;", "")]
		public static unsafe Com.Facebook.Appevents.Cloudbridge.OtherEventConstants[] Values ()
		{
			const string __id = "values.()[Lcom/facebook/appevents/cloudbridge/OtherEventConstants;";
			var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
			return (Com.Facebook.Appevents.Cloudbridge.OtherEventConstants[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (Com.Facebook.Appevents.Cloudbridge.OtherEventConstants));
		}

	}
}
#pragma warning restore 1591
