/*
 * Exposes a Java share utility class to C# as a sealed wrapper whose static methods each forward
 * to one Java static method through JNI. Every call takes the same path: managed arguments become
 * JNI values, the shared _members table finds the Java method by its name-and-signature key, and
 * the returned local reference is wrapped or converted into a managed value. Object arguments
 * become their handles, with null sent as a zero handle, and strings become temporary Java
 * strings. Besides _members, which every member reads, the class holds no state of its own. No
 * member here depends on another having been called first.
 */
using System;
using Android.Graphics;
using Android.Net;
using Com.Facebook.Share.Model;
using Android.OS;
using Android.Content;
using Android.Util;
using Java.Interop;
using Java.Util;
using Org.Json;
using Java.IO;
using Android.Runtime;
namespace Com.Facebook.Share.Internal {
	/// <summary>
	/// The Register attribute ties this class to the Java type named in it. DoNotGenerateAcw marks
	/// it as a wrapper over an existing Java class rather than a new Java type defined from C#. The
	/// class is sealed and its only constructor is internal, so instances come only from existing
	/// Java objects.
	/// </summary>
	[global::Android.Runtime.Register ("com/facebook/share/internal/ShareInternalUtility", DoNotGenerateAcw=true)]
	public sealed class ShareInternalUtility : global::Java.Lang.Object {

		/// <summary>
		/// Each read fetches the Java INSTANCE static field anew. TransferLocalRef hands the
		/// returned local reference to the wrapper, which then owns releasing it.
		/// </summary>
		[global::Android.Runtime.Register ("INSTANCE")]
		public static global::Com.Facebook.Share.Internal.ShareInternalUtility Instance {
			get {
				// The field key is the Java field name, a dot, then its JNI type descriptor. Both
				// parts must match the Java declaration for the lookup to succeed.
				const string __id = "INSTANCE.Lcom/facebook/share/internal/ShareInternalUtility;";
				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<Com.Facebook.Share.Internal.ShareInternalUtility> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Mirrors a Java constant. A C# const is copied into calling assemblies at build time, so
		/// this value must stay equal to the Java field or the two sides will disagree.
		/// </summary>
		[global::Android.Runtime.RegisterField ("MY_STAGING_RESOURCES")]
		public const string MyStagingResources = "me/staging_resources";

		/// <summary>
		/// Also a mirrored Java constant, and it must be kept in step with its Java field in the
		/// same way as MyStagingResources.
		/// </summary>
		[global::Android.Runtime.RegisterField ("STAGING_PARAM")]
		public const string StagingParam = "file";

		/// <summary>
		/// This single lookup table for the Java class serves every static call, the field read and
		/// the threshold properties below. Its class name string must match the Register attribute
		/// on the type.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/facebook/share/internal/ShareInternalUtility", typeof (ShareInternalUtility));

		/// <summary>
		/// Raw handle of the Java class. It lets other binding code in the assembly reach the class
		/// reference directly without going through an instance.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Returns the shared table so that instance-level operations in the Java.Lang.Object base
		/// resolve against the same Java class as the static calls.
		/// </summary>
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType report this wrapper's own Java class and managed type
		/// to the Java.Lang.Object base. The base uses them as the reference level for its
		/// class-based dispatch.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Used when the runtime wraps an existing Java object. The transfer value tells the
		/// wrapper whether it takes over javaReference or must make its own reference to it.
		/// </summary>
		internal ShareInternalUtility (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Passes the story content and the call id as object handles and wraps the returned Java
		/// Bundle. In the finally block, GC.KeepAlive on both arguments keeps their managed
		/// wrappers, and the Java references they hold, from being collected while Java still uses
		/// the raw handles taken from them.
		/// </summary>
		[global::Android.Runtime.Register ("getBackgroundAssetMediaInfo", "(Lcom/facebook/share/model/ShareStoryContent;Ljava/util/UUID;)Landroid/os/Bundle;", "")]
		public static unsafe global::Android.OS.Bundle GetBackgroundAssetMediaInfo (global::Com.Facebook.Share.Model.ShareStoryContent? storyContent, global::Java.Util.UUID? appCallId)
		{
			// The key is the Java method name, a dot, then its JNI signature, including the return
			// type after the closing parenthesis. If a parameter or return type changes on either
			// side without this string being updated, the lookup fails at call time.
			const string __id = "getBackgroundAssetMediaInfo.(Lcom/facebook/share/model/ShareStoryContent;Ljava/util/UUID;)Landroid/os/Bundle;";
			try {
				// stackalloc puts the argument block on the stack, so it lives only for this call.
				// Its length must equal the number of parameters in the signature.
				var __args = stackalloc JniArgumentValue [2];
				// A null argument is sent as IntPtr.Zero, which Java receives as a null reference.
				// The cast to Java.Lang.Object gives access to the underlying handle.
				__args [0] = new JniArgumentValue (storyContent == null ? IntPtr.Zero : ((global::Java.Lang.Object) storyContent).Handle);
				__args [1] = new JniArgumentValue (appCallId == null ? IntPtr.Zero : ((global::Java.Lang.Object) appCallId).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				// TransferLocalRef passes ownership of the returned local reference to the new
				// wrapper, so it is not released here.
				return global::Java.Lang.Object.GetObject<global::Android.OS.Bundle> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (storyContent);
				GC.KeepAlive (appCallId);
			}
		}

		/// <summary>
		/// The only argument is a string, so the call creates a Java string and returns an Android
		/// Pair wrapper. No GC.KeepAlive is needed because native_fullName is a raw handle, not a
		/// managed wrapper that could be collected.
		/// </summary>
		[global::Android.Runtime.Register ("getFieldNameAndNamespaceFromFullName", "(Ljava/lang/String;)Landroid/util/Pair;", "")]
		public static unsafe global::Android.Util.Pair GetFieldNameAndNamespaceFromFullName (string fullName)
		{
			const string __id = "getFieldNameAndNamespaceFromFullName.(Ljava/lang/String;)Landroid/util/Pair;";
			// NewString runs before the try block. If it throws, no reference exists yet and there
			// is nothing to delete.
			var native_fullName = JNIEnv.NewString (fullName);
			try {
				var __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_fullName);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Android.Util.Pair> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Deleting the Java string in finally frees it whether or not the call throws, so
				// repeated calls do not build up local references.
				JNIEnv.DeleteLocalRef (native_fullName);
			}
		}

		/// <summary>
		/// Uses the same two-handle argument pattern as GetBackgroundAssetMediaInfo. The Java List
		/// result is exposed as an IList&lt;Bundle&gt;, and the nullable return type allows for a
		/// null list.
		/// </summary>
		[global::Android.Runtime.Register ("getMediaInfos", "(Lcom/facebook/share/model/ShareMediaContent;Ljava/util/UUID;)Ljava/util/List;", "")]
		public static unsafe global::System.Collections.Generic.IList<global::Android.OS.Bundle>? GetMediaInfos (global::Com.Facebook.Share.Model.ShareMediaContent? mediaContent, global::Java.Util.UUID? appCallId)
		{
			const string __id = "getMediaInfos.(Lcom/facebook/share/model/ShareMediaContent;Ljava/util/UUID;)Ljava/util/List;";
			try {
				var __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (mediaContent == null ? IntPtr.Zero : ((global::Java.Lang.Object) mediaContent).Handle);
				__args [1] = new JniArgumentValue (appCallId == null ? IntPtr.Zero : ((global::Java.Lang.Object) appCallId).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				// JavaList<Bundle>.FromJniHandle takes ownership of the returned list reference
				// under TransferLocalRef and presents it with Bundle elements.
				return global::Android.Runtime.JavaList<global::Android.OS.Bundle>.FromJniHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (mediaContent);
				GC.KeepAlive (appCallId);
			}
		}

		/// <summary>
		/// Takes one Bundle handle and converts the returned Java string into a managed string.
		/// </summary>
		[global::Android.Runtime.Register ("getNativeDialogCompletionGesture", "(Landroid/os/Bundle;)Ljava/lang/String;", "")]
		public static unsafe string GetNativeDialogCompletionGesture (global::Android.OS.Bundle? result)
		{
			const string __id = "getNativeDialogCompletionGesture.(Landroid/os/Bundle;)Ljava/lang/String;";
			try {
				var __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (result == null ? IntPtr.Zero : ((global::Java.Lang.Object) result).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				// JNIEnv.GetString reads the Java string into a managed string, and with
				// TransferLocalRef it also releases the string's local reference.
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (result);
			}
		}

		/// <summary>
		/// Works like GetMediaInfos, except that the list's element type is string, so elements
		/// come back as managed strings.
		/// </summary>
		[global::Android.Runtime.Register ("getPhotoUrls", "(Lcom/facebook/share/model/SharePhotoContent;Ljava/util/UUID;)Ljava/util/List;", "")]
		public static unsafe global::System.Collections.Generic.IList<string>? GetPhotoUrls (global::Com.Facebook.Share.Model.SharePhotoContent? photoContent, global::Java.Util.UUID? appCallId)
		{
			const string __id = "getPhotoUrls.(Lcom/facebook/share/model/SharePhotoContent;Ljava/util/UUID;)Ljava/util/List;";
			try {
				var __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (photoContent == null ? IntPtr.Zero : ((global::Java.Lang.Object) photoContent).Handle);
				__args [1] = new JniArgumentValue (appCallId == null ? IntPtr.Zero : ((global::Java.Lang.Object) appCallId).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Android.Runtime.JavaList<string>.FromJniHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (photoContent);
				GC.KeepAlive (appCallId);
			}
		}

		/// <summary>
		/// Has the same shape as GetNativeDialogCompletionGesture, taking one Bundle and returning
		/// one converted string; only the Java method key differs.
		/// </summary>
		[global::Android.Runtime.Register ("getShareDialogPostId", "(Landroid/os/Bundle;)Ljava/lang/String;", "")]
		public static unsafe string GetShareDialogPostId (global::Android.OS.Bundle? result)
		{
			const string __id = "getShareDialogPostId.(Landroid/os/Bundle;)Ljava/lang/String;";
			try {
				var __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (result == null ? IntPtr.Zero : ((global::Java.Lang.Object) result).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (result);
			}
		}

		/// <summary>
		/// Passes the callback interface by its Java handle. The cast needs the callback object to
		/// be a Java.Lang.Object; any other implementation throws InvalidCastException here, before
		/// the Java call is made.
		/// </summary>
		[global::Android.Runtime.Register ("getShareResultProcessor", "(Lcom/facebook/FacebookCallback;)Lcom/facebook/share/internal/ResultProcessor;", "")]
		public static unsafe global::Com.Facebook.Share.Internal.ResultProcessor GetShareResultProcessor (global::Com.Facebook.IFacebookCallback? callback)
		{
			const string __id = "getShareResultProcessor.(Lcom/facebook/FacebookCallback;)Lcom/facebook/share/internal/ResultProcessor;";
			try {
				var __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (callback == null ? IntPtr.Zero : ((global::Java.Lang.Object) callback).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Internal.ResultProcessor> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (callback);
			}
		}

		/// <summary>
		/// Takes the same argument types as GetBackgroundAssetMediaInfo, story content plus call
		/// id, and also returns a Bundle. Calling the wrong one of the two compiles without
		/// complaint, so the method name is the only thing that tells them apart.
		/// </summary>
		[global::Android.Runtime.Register ("getStickerUrl", "(Lcom/facebook/share/model/ShareStoryContent;Ljava/util/UUID;)Landroid/os/Bundle;", "")]
		public static unsafe global::Android.OS.Bundle GetStickerUrl (global::Com.Facebook.Share.Model.ShareStoryContent? storyContent, global::Java.Util.UUID? appCallId)
		{
			const string __id = "getStickerUrl.(Lcom/facebook/share/model/ShareStoryContent;Ljava/util/UUID;)Landroid/os/Bundle;";
			try {
				var __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (storyContent == null ? IntPtr.Zero : ((global::Java.Lang.Object) storyContent).Handle);
				__args [1] = new JniArgumentValue (appCallId == null ? IntPtr.Zero : ((global::Java.Lang.Object) appCallId).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Android.OS.Bundle> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (storyContent);
				GC.KeepAlive (appCallId);
			}
		}

		/// <summary>
		/// Applies the same two-handle, Bundle-returning pattern to camera-effect content.
		/// </summary>
		[global::Android.Runtime.Register ("getTextureUrlBundle", "(Lcom/facebook/share/model/ShareCameraEffectContent;Ljava/util/UUID;)Landroid/os/Bundle;", "")]
		public static unsafe global::Android.OS.Bundle GetTextureUrlBundle (global::Com.Facebook.Share.Model.ShareCameraEffectContent? cameraEffectContent, global::Java.Util.UUID? appCallId)
		{
			const string __id = "getTextureUrlBundle.(Lcom/facebook/share/model/ShareCameraEffectContent;Ljava/util/UUID;)Landroid/os/Bundle;";
			try {
				var __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (cameraEffectContent == null ? IntPtr.Zero : ((global::Java.Lang.Object) cameraEffectContent).Handle);
				__args [1] = new JniArgumentValue (appCallId == null ? IntPtr.Zero : ((global::Java.Lang.Object) appCallId).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Android.OS.Bundle> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (cameraEffectContent);
				GC.KeepAlive (appCallId);
			}
		}

		/// <summary>
		/// Takes one Uri handle and returns a Java string converted through JNIEnv.GetString, which
		/// also releases that string's reference.
		/// </summary>
		[global::Android.Runtime.Register ("getUriExtension", "(Landroid/net/Uri;)Ljava/lang/String;", "")]
		public static unsafe string GetUriExtension (global::Android.Net.Uri? uri)
		{
			const string __id = "getUriExtension.(Landroid/net/Uri;)Ljava/lang/String;";
			try {
				var __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (uri == null ? IntPtr.Zero : ((global::Java.Lang.Object) uri).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (uri);
			}
		}

		/// <summary>
		/// Takes two handles and returns a string. The string's local reference is released by
		/// GetString's TransferLocalRef handling.
		/// </summary>
		[global::Android.Runtime.Register ("getVideoUrl", "(Lcom/facebook/share/model/ShareVideoContent;Ljava/util/UUID;)Ljava/lang/String;", "")]
		public static unsafe string GetVideoUrl (global::Com.Facebook.Share.Model.ShareVideoContent? videoContent, global::Java.Util.UUID? appCallId)
		{
			const string __id = "getVideoUrl.(Lcom/facebook/share/model/ShareVideoContent;Ljava/util/UUID;)Ljava/lang/String;";
			try {
				var __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (videoContent == null ? IntPtr.Zero : ((global::Java.Lang.Object) videoContent).Handle);
				__args [1] = new JniArgumentValue (appCallId == null ? IntPtr.Zero : ((global::Java.Lang.Object) appCallId).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (videoContent);
				GC.KeepAlive (appCallId);
			}
		}

		/// <summary>
		/// requestCode and resultCode go across as JNI ints, and InvokeBooleanMethod returns a
		/// primitive, so no result reference has to be wrapped or released. Only data and
		/// resultProcessor are kept alive in finally, because the ints have no wrapper that could
		/// be collected.
		/// </summary>
		[global::Android.Runtime.Register ("handleActivityResult", "(IILandroid/content/Intent;Lcom/facebook/share/internal/ResultProcessor;)Z", "")]
		public static unsafe bool HandleActivityResult (int requestCode, int resultCode, global::Android.Content.Intent? data, global::Com.Facebook.Share.Internal.ResultProcessor? resultProcessor)
		{
			const string __id = "handleActivityResult.(IILandroid/content/Intent;Lcom/facebook/share/internal/ResultProcessor;)Z";
			try {
				var __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue (requestCode);
				__args [1] = new JniArgumentValue (resultCode);
				__args [2] = new JniArgumentValue (data == null ? IntPtr.Zero : ((global::Java.Lang.Object) data).Handle);
				__args [3] = new JniArgumentValue (resultProcessor == null ? IntPtr.Zero : ((global::Java.Lang.Object) resultProcessor).Handle);
				// The boolean comes straight back from the JNI call; there is no handle to
				// convert.
				var __rm = _members.StaticMethods.InvokeBooleanMethod (__id, __args);
				return __rm;
			} finally {
				GC.KeepAlive (data);
				GC.KeepAlive (resultProcessor);
			}
		}

		/// <summary>
		/// The error string becomes a Java local reference that is deleted in finally. The callback
		/// wrapper is kept alive separately, since only the string handle is owned by this method.
		/// </summary>
		[global::Android.Runtime.Register ("invokeCallbackWithError", "(Lcom/facebook/FacebookCallback;Ljava/lang/String;)V", "")]
		public static unsafe void InvokeCallbackWithError (global::Com.Facebook.IFacebookCallback? callback, string error)
		{
			const string __id = "invokeCallbackWithError.(Lcom/facebook/FacebookCallback;Ljava/lang/String;)V";
			var native_error = JNIEnv.NewString (error);
			try {
				var __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (callback == null ? IntPtr.Zero : ((global::Java.Lang.Object) callback).Handle);
				__args [1] = new JniArgumentValue (native_error);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_error);
				GC.KeepAlive (callback);
			}
		}

		/// <summary>
		/// The exception's handle is taken through a Java.Lang.Throwable cast rather than
		/// Java.Lang.Object. A null exception still becomes a zero handle, like the other objects.
		/// </summary>
		[global::Android.Runtime.Register ("invokeCallbackWithException", "(Lcom/facebook/FacebookCallback;Ljava/lang/Exception;)V", "")]
		public static unsafe void InvokeCallbackWithException (global::Com.Facebook.IFacebookCallback? callback, global::Java.Lang.Exception? exception)
		{
			const string __id = "invokeCallbackWithException.(Lcom/facebook/FacebookCallback;Ljava/lang/Exception;)V";
			try {
				var __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (callback == null ? IntPtr.Zero : ((global::Java.Lang.Object) callback).Handle);
				// The Throwable cast needs the managed exception to be a Java.Lang.Throwable; any
				// other type throws InvalidCastException before the call.
				__args [1] = new JniArgumentValue (exception == null ? IntPtr.Zero : ((global::Java.Lang.Throwable) exception).Handle);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				GC.KeepAlive (callback);
				GC.KeepAlive (exception);
			}
		}

		/// <summary>
		/// Passes three arguments in signature order: callback, post id string and graph response.
		/// Only postId needs a local reference deleted; the two object wrappers are kept alive
		/// instead.
		/// </summary>
		[global::Android.Runtime.Register ("invokeCallbackWithResults", "(Lcom/facebook/FacebookCallback;Ljava/lang/String;Lcom/facebook/GraphResponse;)V", "")]
		public static unsafe void InvokeCallbackWithResults (global::Com.Facebook.IFacebookCallback? callback, string postId, global::Com.Facebook.GraphResponse? graphResponse)
		{
			const string __id = "invokeCallbackWithResults.(Lcom/facebook/FacebookCallback;Ljava/lang/String;Lcom/facebook/GraphResponse;)V";
			var native_postId = JNIEnv.NewString (postId);
			try {
				var __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (callback == null ? IntPtr.Zero : ((global::Java.Lang.Object) callback).Handle);
				__args [1] = new JniArgumentValue (native_postId);
				__args [2] = new JniArgumentValue (graphResponse == null ? IntPtr.Zero : ((global::Java.Lang.Object) graphResponse).Handle);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_postId);
				GC.KeepAlive (callback);
				GC.KeepAlive (graphResponse);
			}
		}

		/// <summary>
		/// Takes a single callback argument and returns nothing; InvokeVoidMethod only runs the
		/// Java method.
		/// </summary>
		[global::Android.Runtime.Register ("invokeOnCancelCallback", "(Lcom/facebook/FacebookCallback;)V", "")]
		public static unsafe void InvokeOnCancelCallback (global::Com.Facebook.IFacebookCallback? callback)
		{
			const string __id = "invokeOnCancelCallback.(Lcom/facebook/FacebookCallback;)V";
			try {
				var __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (callback == null ? IntPtr.Zero : ((global::Java.Lang.Object) callback).Handle);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				GC.KeepAlive (callback);
			}
		}

		/// <summary>
		/// The three InvokeOnErrorCallback overloads are told apart on the Java side only by their
		/// signature strings. This one takes a FacebookException and passes it through its
		/// Throwable handle.
		/// </summary>
		[global::Android.Runtime.Register ("invokeOnErrorCallback", "(Lcom/facebook/FacebookCallback;Lcom/facebook/FacebookException;)V", "")]
		public static unsafe void InvokeOnErrorCallback (global::Com.Facebook.IFacebookCallback? callback, global::Com.Facebook.FacebookException? ex)
		{
			const string __id = "invokeOnErrorCallback.(Lcom/facebook/FacebookCallback;Lcom/facebook/FacebookException;)V";
			try {
				var __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (callback == null ? IntPtr.Zero : ((global::Java.Lang.Object) callback).Handle);
				__args [1] = new JniArgumentValue (ex == null ? IntPtr.Zero : ((global::Java.Lang.Throwable) ex).Handle);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				GC.KeepAlive (callback);
				GC.KeepAlive (ex);
			}
		}

		/// <summary>
		/// This overload takes a graph response and a message. The message becomes a Java string
		/// that is deleted in finally, while the callback and response wrappers are kept alive
		/// until the call ends.
		/// </summary>
		[global::Android.Runtime.Register ("invokeOnErrorCallback", "(Lcom/facebook/FacebookCallback;Lcom/facebook/GraphResponse;Ljava/lang/String;)V", "")]
		public static unsafe void InvokeOnErrorCallback (global::Com.Facebook.IFacebookCallback? callback, global::Com.Facebook.GraphResponse? response, string message)
		{
			const string __id = "invokeOnErrorCallback.(Lcom/facebook/FacebookCallback;Lcom/facebook/GraphResponse;Ljava/lang/String;)V";
			var native_message = JNIEnv.NewString (message);
			try {
				var __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (callback == null ? IntPtr.Zero : ((global::Java.Lang.Object) callback).Handle);
				__args [1] = new JniArgumentValue (response == null ? IntPtr.Zero : ((global::Java.Lang.Object) response).Handle);
				__args [2] = new JniArgumentValue (native_message);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_message);
				GC.KeepAlive (callback);
				GC.KeepAlive (response);
			}
		}

		/// <summary>
		/// This overload takes only a message. It handles the string's lifetime the same way as the
		/// graph-response overload above, deleting it in finally.
		/// </summary>
		[global::Android.Runtime.Register ("invokeOnErrorCallback", "(Lcom/facebook/FacebookCallback;Ljava/lang/String;)V", "")]
		public static unsafe void InvokeOnErrorCallback (global::Com.Facebook.IFacebookCallback? callback, string message)
		{
			const string __id = "invokeOnErrorCallback.(Lcom/facebook/FacebookCallback;Ljava/lang/String;)V";
			var native_message = JNIEnv.NewString (message);
			try {
				var __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (callback == null ? IntPtr.Zero : ((global::Java.Lang.Object) callback).Handle);
				__args [1] = new JniArgumentValue (native_message);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_message);
				GC.KeepAlive (callback);
			}
		}

		/// <summary>
		/// Has the same shape as the message-only InvokeOnErrorCallback, but the string argument
		/// carries a post id instead of a message.
		/// </summary>
		[global::Android.Runtime.Register ("invokeOnSuccessCallback", "(Lcom/facebook/FacebookCallback;Ljava/lang/String;)V", "")]
		public static unsafe void InvokeOnSuccessCallback (global::Com.Facebook.IFacebookCallback? callback, string postId)
		{
			const string __id = "invokeOnSuccessCallback.(Lcom/facebook/FacebookCallback;Ljava/lang/String;)V";
			var native_postId = JNIEnv.NewString (postId);
			try {
				var __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (callback == null ? IntPtr.Zero : ((global::Java.Lang.Object) callback).Handle);
				__args [1] = new JniArgumentValue (native_postId);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_postId);
				GC.KeepAlive (callback);
			}
		}

		/// <summary>
		/// The three NewUploadStagingResourceWithImageRequest overloads differ only in the image
		/// source: a Bitmap, a Uri or a File. That choice selects the signature string and
		/// therefore the Java overload. A bare null as the second argument is ambiguous at compile
		/// time, so callers must cast it to pick an overload.
		/// </summary>
		[global::Android.Runtime.Register ("newUploadStagingResourceWithImageRequest", "(Lcom/facebook/AccessToken;Landroid/graphics/Bitmap;Lcom/facebook/GraphRequest$Callback;)Lcom/facebook/GraphRequest;", "")]
		public static unsafe global::Com.Facebook.GraphRequest NewUploadStagingResourceWithImageRequest (global::Com.Facebook.AccessToken? accessToken, global::Android.Graphics.Bitmap? image, global::Com.Facebook.GraphRequest.ICallback? callback)
		{
			const string __id = "newUploadStagingResourceWithImageRequest.(Lcom/facebook/AccessToken;Landroid/graphics/Bitmap;Lcom/facebook/GraphRequest$Callback;)Lcom/facebook/GraphRequest;";
			try {
				var __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (accessToken == null ? IntPtr.Zero : ((global::Java.Lang.Object) accessToken).Handle);
				__args [1] = new JniArgumentValue (image == null ? IntPtr.Zero : ((global::Java.Lang.Object) image).Handle);
				__args [2] = new JniArgumentValue (callback == null ? IntPtr.Zero : ((global::Java.Lang.Object) callback).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				// Wraps the returned Java GraphRequest. Each of the three overloads keeps all
				// three argument wrappers alive until the call ends.
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.GraphRequest> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (accessToken);
				GC.KeepAlive (image);
				GC.KeepAlive (callback);
			}
		}

		/// <summary>
		/// Uri variant: the image is passed by its Uri handle, and the signature names
		/// android/net/Uri.
		/// </summary>
		[global::Android.Runtime.Register ("newUploadStagingResourceWithImageRequest", "(Lcom/facebook/AccessToken;Landroid/net/Uri;Lcom/facebook/GraphRequest$Callback;)Lcom/facebook/GraphRequest;", "")]
		public static unsafe global::Com.Facebook.GraphRequest NewUploadStagingResourceWithImageRequest (global::Com.Facebook.AccessToken? accessToken, global::Android.Net.Uri? imageUri, global::Com.Facebook.GraphRequest.ICallback? callback)
		{
			const string __id = "newUploadStagingResourceWithImageRequest.(Lcom/facebook/AccessToken;Landroid/net/Uri;Lcom/facebook/GraphRequest$Callback;)Lcom/facebook/GraphRequest;";
			try {
				var __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (accessToken == null ? IntPtr.Zero : ((global::Java.Lang.Object) accessToken).Handle);
				__args [1] = new JniArgumentValue (imageUri == null ? IntPtr.Zero : ((global::Java.Lang.Object) imageUri).Handle);
				__args [2] = new JniArgumentValue (callback == null ? IntPtr.Zero : ((global::Java.Lang.Object) callback).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.GraphRequest> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (accessToken);
				GC.KeepAlive (imageUri);
				GC.KeepAlive (callback);
			}
		}

		/// <summary>
		/// File variant: it takes a Java.IO.File, not a System.IO type, so a managed path must
		/// first be wrapped in a Java File.
		/// </summary>
		[global::Android.Runtime.Register ("newUploadStagingResourceWithImageRequest", "(Lcom/facebook/AccessToken;Ljava/io/File;Lcom/facebook/GraphRequest$Callback;)Lcom/facebook/GraphRequest;", "")]
		public static unsafe global::Com.Facebook.GraphRequest NewUploadStagingResourceWithImageRequest (global::Com.Facebook.AccessToken? accessToken, global::Java.IO.File? file, global::Com.Facebook.GraphRequest.ICallback? callback)
		{
			const string __id = "newUploadStagingResourceWithImageRequest.(Lcom/facebook/AccessToken;Ljava/io/File;Lcom/facebook/GraphRequest$Callback;)Lcom/facebook/GraphRequest;";
			try {
				var __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (accessToken == null ? IntPtr.Zero : ((global::Java.Lang.Object) accessToken).Handle);
				__args [1] = new JniArgumentValue (file == null ? IntPtr.Zero : ((global::Java.Lang.Object) file).Handle);
				__args [2] = new JniArgumentValue (callback == null ? IntPtr.Zero : ((global::Java.Lang.Object) callback).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.GraphRequest> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (accessToken);
				GC.KeepAlive (file);
				GC.KeepAlive (callback);
			}
		}

		/// <summary>
		/// Passes requestCode as an int together with the callback-manager and callback handles.
		/// Both wrappers are kept alive until the call returns.
		/// </summary>
		[global::Android.Runtime.Register ("registerSharerCallback", "(ILcom/facebook/CallbackManager;Lcom/facebook/FacebookCallback;)V", "")]
		public static unsafe void RegisterSharerCallback (int requestCode, global::Com.Facebook.ICallbackManager? callbackManager, global::Com.Facebook.IFacebookCallback? callback)
		{
			const string __id = "registerSharerCallback.(ILcom/facebook/CallbackManager;Lcom/facebook/FacebookCallback;)V";
			try {
				var __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (requestCode);
				__args [1] = new JniArgumentValue (callbackManager == null ? IntPtr.Zero : ((global::Java.Lang.Object) callbackManager).Handle);
				__args [2] = new JniArgumentValue (callback == null ? IntPtr.Zero : ((global::Java.Lang.Object) callback).Handle);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				GC.KeepAlive (callbackManager);
				GC.KeepAlive (callback);
			}
		}

		/// <summary>
		/// The only method without try/finally. Its single argument is an int, so there is no
		/// string reference to delete and no wrapper to keep alive.
		/// </summary>
		[global::Android.Runtime.Register ("registerStaticShareCallback", "(I)V", "")]
		public static unsafe void RegisterStaticShareCallback (int requestCode)
		{
			const string __id = "registerStaticShareCallback.(I)V";
			var __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (requestCode);
			_members.StaticMethods.InvokeVoidMethod (__id, __args);
		}

		/// <summary>
		/// requireNamespace is sent as a JNI boolean alongside the array handle, and the result is
		/// wrapped as a JSONArray.
		/// </summary>
		[global::Android.Runtime.Register ("removeNamespacesFromOGJsonArray", "(Lorg/json/JSONArray;Z)Lorg/json/JSONArray;", "")]
		public static unsafe global::Org.Json.JSONArray RemoveNamespacesFromOGJsonArray (global::Org.Json.JSONArray? jsonArray, bool requireNamespace)
		{
			const string __id = "removeNamespacesFromOGJsonArray.(Lorg/json/JSONArray;Z)Lorg/json/JSONArray;";
			try {
				var __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (jsonArray == null ? IntPtr.Zero : ((global::Java.Lang.Object) jsonArray).Handle);
				__args [1] = new JniArgumentValue (requireNamespace);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Org.Json.JSONArray> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (jsonArray);
			}
		}

		/// <summary>
		/// Object counterpart of the JSONArray method, with the same boolean flag and a JSONObject
		/// wrapper as the result.
		/// </summary>
		[global::Android.Runtime.Register ("removeNamespacesFromOGJsonObject", "(Lorg/json/JSONObject;Z)Lorg/json/JSONObject;", "")]
		public static unsafe global::Org.Json.JSONObject RemoveNamespacesFromOGJsonObject (global::Org.Json.JSONObject? jsonObject, bool requireNamespace)
		{
			const string __id = "removeNamespacesFromOGJsonObject.(Lorg/json/JSONObject;Z)Lorg/json/JSONObject;";
			try {
				var __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (jsonObject == null ? IntPtr.Zero : ((global::Java.Lang.Object) jsonObject).Handle);
				__args [1] = new JniArgumentValue (requireNamespace);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Org.Json.JSONObject> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (jsonObject);
			}
		}

		/// <summary>
		/// The call id comes first here and the content second, the reverse of the media methods.
		/// Because the two parameter types differ, a swapped call does not compile.
		/// </summary>
		[global::Android.Runtime.Register ("toJSONObjectForCall", "(Ljava/util/UUID;Lcom/facebook/share/model/ShareOpenGraphContent;)Lorg/json/JSONObject;", "")]
		public static unsafe global::Org.Json.JSONObject ToJSONObjectForCall (global::Java.Util.UUID? callId, global::Com.Facebook.Share.Model.ShareOpenGraphContent? content)
		{
			const string __id = "toJSONObjectForCall.(Ljava/util/UUID;Lcom/facebook/share/model/ShareOpenGraphContent;)Lorg/json/JSONObject;";
			try {
				var __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (callId == null ? IntPtr.Zero : ((global::Java.Lang.Object) callId).Handle);
				__args [1] = new JniArgumentValue (content == null ? IntPtr.Zero : ((global::Java.Lang.Object) content).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Org.Json.JSONObject> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (callId);
				GC.KeepAlive (content);
			}
		}

		/// <summary>
		/// Takes a single content handle and returns a JSONObject wrapper; it does not take a call
		/// id, unlike ToJSONObjectForCall.
		/// </summary>
		[global::Android.Runtime.Register ("toJSONObjectForWeb", "(Lcom/facebook/share/model/ShareOpenGraphContent;)Lorg/json/JSONObject;", "")]
		public static unsafe global::Org.Json.JSONObject ToJSONObjectForWeb (global::Com.Facebook.Share.Model.ShareOpenGraphContent? shareOpenGraphContent)
		{
			const string __id = "toJSONObjectForWeb.(Lcom/facebook/share/model/ShareOpenGraphContent;)Lorg/json/JSONObject;";
			try {
				var __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (shareOpenGraphContent == null ? IntPtr.Zero : ((global::Java.Lang.Object) shareOpenGraphContent).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Org.Json.JSONObject> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (shareOpenGraphContent);
			}
		}
	}
}
