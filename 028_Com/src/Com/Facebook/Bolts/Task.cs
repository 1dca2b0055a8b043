/*
 * Wraps the Java Task class and its nested types as managed peers, so C# code can create, chain,
 * complete and wait on Java tasks. Each member finds its Java counterpart in the shared _members
 * table by a "name.signature" key, copies its arguments into a JNI argument buffer, makes the
 * call, and wraps any returned Java reference in a managed peer. Static factories build new tasks,
 * instance methods chain further work onto an existing task and return another Task peer, and the
 * nested Companion offers the same factories as instance calls. The nested handler interface and
 * its invoker carry calls in both directions between Java and managed code. References returned by
 * Java are given to GetObject with TransferLocalRef, references made locally are deleted in
 * finally blocks, and managed arguments are held with GC.KeepAlive until the Java call returns.
 */
using System;
using System.Collections.Generic;

using Android.Runtime;

using Java.Interop;

namespace Com.Facebook.Bolts {
	/// <summary>
	/// Binds this type to the JNI name of the Java class. DoNotGenerateAcw stops the build from
	/// emitting a Java wrapper class, because the Java class already exists in the bound library
	/// and this peer only forwards to it. The class is sealed, so there are no managed overrides
	/// that such a wrapper would have to route.
	/// </summary>
	[global::Android.Runtime.Register ("com/facebook/bolts/Task", DoNotGenerateAcw=true)]
	[global::Java.Interop.JavaTypeParameters (new string [] {"TResult"})]
	public sealed class Task : global::Java.Lang.Object {

		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/field[@name='BACKGROUND_EXECUTOR']"
		[Register ("BACKGROUND_EXECUTOR")]
		public static global::Java.Util.Concurrent.IExecutorService BackgroundExecutor {
			// Nothing is cached here: each get reads the Java static field again through JNI and
			// resolves a peer for the result, so a caller that needs the executor repeatedly can
			// hold on to the returned value.
			get {
				// The key joins the field name and its JNI type descriptor, and it must match the
				// Java field exactly or the lookup fails. GetObjectValue returns a local
				// reference; TransferLocalRef gives it to GetObject, which takes over releasing
				// it. A null Java field gives a zero handle and so a null result.
				return global::Java.Lang.Object.GetObject<global::Java.Util.Concurrent.IExecutorService>(_members.StaticFields.GetObjectValue ("BACKGROUND_EXECUTOR.Ljava/util/concurrent/ExecutorService;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/field[@name='UI_THREAD_EXECUTOR']"
		[Register ("UI_THREAD_EXECUTOR")]
		public static global::Java.Util.Concurrent.IExecutor UiThreadExecutor {
			// Follows the same read-and-wrap path as BackgroundExecutor, but the field is typed as
			// the narrower Executor interface, so the descriptor in the key ends in Executor
			// rather than ExecutorService.
			get {
				// The descriptor "Ljava/util/concurrent/Executor;" must agree with the field's
				// declared Java type; asking for ExecutorService here would not find the field.
				return global::Java.Lang.Object.GetObject<global::Java.Util.Concurrent.IExecutor>(_members.StaticFields.GetObjectValue ("UI_THREAD_EXECUTOR.Ljava/util/concurrent/Executor;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Hides the base class_ref with this class's own JNI class handle, read from the shared
		// _members table, so code that asks this type for its class gets the Task class and not
		// the base object class.
		internal static new IntPtr class_ref {
			get {
				// PeerReference is the class reference held by _members, and the table owns it, so
				// callers must not delete the handle returned here.
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		// Gives the base peer the same member table that every call in this class uses, so method
		// and field lookups made through the base peer resolve against the Task class.
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		// The threshold class and type are the Java class and managed type this peer binds; the
		// base class compares them with the object's actual classes when it resolves calls.
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		// Pairs with ThresholdClass: the managed side of the same binding, taken from the member
		// table so the two cannot drift apart.
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		// Wraps an existing Java reference rather than creating a Java object; transfer tells the
		// base whether this peer takes ownership of the handle or must copy it. No other
		// constructor is declared, so Task peers come only from wrapping references, such as those
		// the factory methods return.
		internal Task (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='getError' and count(parameter)=0]"
		public unsafe global::Java.Lang.Exception Error {
			[Register ("getError", "()Ljava/lang/Exception;", "")]
			get {
				// Name-plus-JNI-signature key used to find the Java getter in _members; it has to
				// match the Register signature above character for character.
				const string __id = "getError.()Ljava/lang/Exception;";
				// InvokeNonvirtualObjectMethod calls exactly the declared Java method on this
				// object with no arguments (hence null). The returned local reference is adopted
				// by GetObject, and a Java null becomes a managed null, so a task with no error
				// yields null here.
				return global::Java.Lang.Object.GetObject<global::Java.Lang.Exception> (_members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		
		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='isCancelled' and count(parameter)=0]"
		public unsafe bool IsCancelled {
			// The "()Z" signature marks a Java boolean return, which comes back as a C# bool with
			// no peer wrapping and no reference to release.
			[Register ("isCancelled", "()Z", "")]
			get {
				const string __id = "isCancelled.()Z";
				// A null argument pointer is passed because the Java method takes no parameters;
				// passing a buffer would not change the call.
				return _members.InstanceMethods.InvokeNonvirtualBooleanMethod (__id, this, null);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='isCompleted' and count(parameter)=0]"
		public unsafe bool IsCompleted {
			// Same pattern as IsCancelled; the value reflects the Java task's state at the moment
			// of the call, so two reads can differ while the task is still running elsewhere.
			[Register ("isCompleted", "()Z", "")]
			get {
				const string __id = "isCompleted.()Z";
				return _members.InstanceMethods.InvokeNonvirtualBooleanMethod (__id, this, null);
			}
		}
		
		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='isFaulted' and count(parameter)=0]"
		public unsafe bool IsFaulted {
			// Reads the faulted flag through the same boolean path; pair it with Error to fetch
			// the exception once this returns true.
			[Register ("isFaulted", "()Z", "")]
			get {
				const string __id = "isFaulted.()Z";
				return _members.InstanceMethods.InvokeNonvirtualBooleanMethod (__id, this, null);
			}
		}
		
		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='getResult' and count(parameter)=0]"
		public unsafe global::Java.Lang.Object Result {
			// The Java result type is erased to java.lang.Object in the signature, so the peer
			// type GetObject creates follows the runtime Java object, and callers convert it to
			// the type they expect.
			[Register ("getResult", "()Ljava/lang/Object;", "")]
			get {
				const string __id = "getResult.()Ljava/lang/Object;";
				// The local reference returned for the result is handed to GetObject with
				// TransferLocalRef; a Java null result comes back as a managed null.
				return global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (_members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='getUnobservedExceptionHandler' and count(parameter)=0]"
		public static unsafe global::Com.Facebook.Bolts.Task.IUnobservedExceptionHandler UnobservedExceptionHandler {
			// Static property over a Java static getter and setter pair; both halves go through
			// StaticMethods, so no Task instance is needed and the value is shared by the whole
			// Java class.
			[Register ("getUnobservedExceptionHandler", "()Lcom/facebook/bolts/Task$UnobservedExceptionHandler;", "")]
			get {
				const string __id = "getUnobservedExceptionHandler.()Lcom/facebook/bolts/Task$UnobservedExceptionHandler;";
				// The returned handler may be a Java object or a managed implementation; GetObject
				// resolves it to an existing peer or wraps it, using the invoker named on the
				// interface's Register attribute for plain Java objects.
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task.IUnobservedExceptionHandler> (_members.StaticMethods.InvokeObjectMethod (__id, null).Handle, JniHandleOwnership.TransferLocalRef);
			}
			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='setUnobservedExceptionHandler' and count(parameter)=1 and parameter[1][@type='com.facebook.bolts.Task.UnobservedExceptionHandler']]"
			[Register ("setUnobservedExceptionHandler", "(Lcom/facebook/bolts/Task$UnobservedExceptionHandler;)V", "")]
			set {
				// Key for the static setter; its "V" return means InvokeVoidMethod is used and
				// nothing is wrapped.
				const string __id = "setUnobservedExceptionHandler.(Lcom/facebook/bolts/Task$UnobservedExceptionHandler;)V";
				try {
					// stackalloc places the one-slot argument buffer on the stack, so it needs no
					// freeing and is gone when the setter returns; it is only valid for the
					// duration of this call.
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					// A null value is sent as a zero handle, which Java sees as null; otherwise
					// the peer's existing handle is passed without making a new reference, which
					// is why nothing is deleted afterwards.
					__args [0] = new JniArgumentValue ((value == null) ? IntPtr.Zero : ((global::Java.Lang.Object) value).Handle);
					_members.StaticMethods.InvokeVoidMethod (__id, __args);
				} finally {
					// Keeps the managed handler reachable until the Java call has returned, so its
					// peer cannot be collected, and its handle released, while Java is still
					// reading the argument.
					GC.KeepAlive (value);
				}
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='call' and count(parameter)=1 and parameter[1][@type='java.util.concurrent.Callable']]"
		[Register ("call", "(Ljava/util/concurrent/Callable;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TResult"})]
		public static unsafe global::Com.Facebook.Bolts.Task Call (global::Java.Util.Concurrent.ICallable callable)
		{
			// Static Call overload with only the callable; the Java method picks the executor and
			// cancellation behaviour when they are not supplied.
			const string __id = "call.(Ljava/util/concurrent/Callable;)Lcom/facebook/bolts/Task;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// The callable is passed through its existing peer handle; null becomes Java null,
				// and what Java does with a null callable is decided on the Java side.
				__args [0] = new JniArgumentValue ((callable == null) ? IntPtr.Zero : ((global::Java.Lang.Object) callable).Handle);
				// The call returns the new Java task as a local reference in __rm, which is
				// wrapped on the next line before the finally block runs.
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				// TransferLocalRef hands the returned reference to GetObject, so this method must
				// not delete it itself; deleting it as well would release the reference twice.
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Runs after the Java call returns or throws, so the callable's peer stays alive
				// for the whole call in both cases.
				GC.KeepAlive (callable);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='call' and count(parameter)=2 and parameter[1][@type='java.util.concurrent.Callable'] and parameter[2][@type='com.facebook.bolts.CancellationToken']]"
		[Register ("call", "(Ljava/util/concurrent/Callable;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TResult"})]
		public static unsafe global::Com.Facebook.Bolts.Task Call (global::Java.Util.Concurrent.ICallable callable, global::Com.Facebook.Bolts.CancellationToken ct)
		{
			// Adds a cancellation token to Call; the signature lists Callable first and
			// CancellationToken second, and the buffer slots below follow that order.
			const string __id = "call.(Ljava/util/concurrent/Callable;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;";
			try {
				// Two slots, one per Java parameter: slot 0 holds the callable and slot 1 the
				// token. Swapping them would pass a token where Java expects a Callable.
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((callable == null) ? IntPtr.Zero : ((global::Java.Lang.Object) callable).Handle);
				// A null token is sent as Java null, which is how a caller asks for no
				// cancellation token on this overload.
				__args [1] = new JniArgumentValue ((ct == null) ? IntPtr.Zero : ((global::Java.Lang.Object) ct).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (callable);
				// Both managed arguments are kept alive, not just the first, because Java reads
				// both handles during the call.
				GC.KeepAlive (ct);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='call' and count(parameter)=2 and parameter[1][@type='java.util.concurrent.Callable'] and parameter[2][@type='java.util.concurrent.Executor']]"
		[Register ("call", "(Ljava/util/concurrent/Callable;Ljava/util/concurrent/Executor;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TResult"})]
		public static unsafe global::Com.Facebook.Bolts.Task Call (global::Java.Util.Concurrent.ICallable callable, global::Java.Util.Concurrent.IExecutor executor)
		{
			// Executor variant of Call: the second slot carries the executor that Java is asked to
			// run the callable on, such as the UiThreadExecutor or BackgroundExecutor values
			// above.
			const string __id = "call.(Ljava/util/concurrent/Callable;Ljava/util/concurrent/Executor;)Lcom/facebook/bolts/Task;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((callable == null) ? IntPtr.Zero : ((global::Java.Lang.Object) callable).Handle);
				// The executor is passed by its peer handle; a managed class implementing
				// IExecutor reaches Java through its own peer handle.
				__args [1] = new JniArgumentValue ((executor == null) ? IntPtr.Zero : ((global::Java.Lang.Object) executor).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (callable);
				GC.KeepAlive (executor);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='call' and count(parameter)=3 and parameter[1][@type='java.util.concurrent.Callable'] and parameter[2][@type='java.util.concurrent.Executor'] and parameter[3][@type='com.facebook.bolts.CancellationToken']]"
		[Register ("call", "(Ljava/util/concurrent/Callable;Ljava/util/concurrent/Executor;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TResult"})]
		public static unsafe global::Com.Facebook.Bolts.Task Call (global::Java.Util.Concurrent.ICallable callable, global::Java.Util.Concurrent.IExecutor executor, global::Com.Facebook.Bolts.CancellationToken ct)
		{
			// Widest Call overload, taking callable, executor and token, which fill slots 0, 1 and
			// 2 in the order of the JNI signature.
			const string __id = "call.(Ljava/util/concurrent/Callable;Ljava/util/concurrent/Executor;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;";
			try {
				// Three slots for three reference parameters; the count must equal the number of
				// parameters in the signature or the Java side reads a wrong argument list.
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue ((callable == null) ? IntPtr.Zero : ((global::Java.Lang.Object) callable).Handle);
				__args [1] = new JniArgumentValue ((executor == null) ? IntPtr.Zero : ((global::Java.Lang.Object) executor).Handle);
				// Slot 2 is the token, the last parameter in the signature; each slot turns a null
				// argument into Java null independently.
				__args [2] = new JniArgumentValue ((ct == null) ? IntPtr.Zero : ((global::Java.Lang.Object) ct).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (callable);
				GC.KeepAlive (executor);
				// Each of the three peers gets its own KeepAlive, so none can be collected before
				// the Java call finishes reading its handle.
				GC.KeepAlive (ct);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='callInBackground' and count(parameter)=1 and parameter[1][@type='java.util.concurrent.Callable']]"
		[Register ("callInBackground", "(Ljava/util/concurrent/Callable;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TResult"})]
		public static unsafe global::Com.Facebook.Bolts.Task CallInBackground (global::Java.Util.Concurrent.ICallable callable)
		{
			// Background variant of Call with only a callable; the executor is chosen on the Java
			// side, which is how it differs from the Call overload that takes an explicit
			// executor.
			const string __id = "callInBackground.(Ljava/util/concurrent/Callable;)Lcom/facebook/bolts/Task;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((callable == null) ? IntPtr.Zero : ((global::Java.Lang.Object) callable).Handle);
				// Static invocation on the class, with no instance involved, and the new task
				// comes back as a local reference for GetObject to adopt.
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (callable);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='callInBackground' and count(parameter)=2 and parameter[1][@type='java.util.concurrent.Callable'] and parameter[2][@type='com.facebook.bolts.CancellationToken']]"
		[Register ("callInBackground", "(Ljava/util/concurrent/Callable;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TResult"})]
		public static unsafe global::Com.Facebook.Bolts.Task CallInBackground (global::Java.Util.Concurrent.ICallable callable, global::Com.Facebook.Bolts.CancellationToken ct)
		{
			// Adds a token to CallInBackground; the buffer order is callable in slot 0 and token
			// in slot 1, matching the signature.
			const string __id = "callInBackground.(Ljava/util/concurrent/Callable;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((callable == null) ? IntPtr.Zero : ((global::Java.Lang.Object) callable).Handle);
				// The token may be null, which passes Java null in slot 1.
				__args [1] = new JniArgumentValue ((ct == null) ? IntPtr.Zero : ((global::Java.Lang.Object) ct).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (callable);
				GC.KeepAlive (ct);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='cancelled' and count(parameter)=0]"
		[Register ("cancelled", "()Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TResult"})]
		public static unsafe global::Com.Facebook.Bolts.Task Cancelled ()
		{
			// Takes no arguments, so there is no buffer, no try/finally and nothing to keep alive;
			// the only reference handled is the returned task.
			const string __id = "cancelled.()Lcom/facebook/bolts/Task;";
			// Null stands for an empty argument list for this no-parameter static method.
			var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
			// Each call wraps whatever task reference Java returns; whether Java hands back a
			// fresh or a shared task is decided in Java, and the wrapper maps it to a peer either
			// way.
			return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='cast' and count(parameter)=0]"
		[Register ("cast", "()Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TOut"})]
		public unsafe global::Com.Facebook.Bolts.Task Cast ()
		{
			// Instance call with no arguments. The Java signature returns a plain Task, so this C#
			// method gives back an untyped Task peer over the same kind of Java object; the TOut
			// parameter exists only on the Java side.
			const string __id = "cast.()Lcom/facebook/bolts/Task;";
			// The call is made against this peer's Java object, and the returned reference is
			// adopted by GetObject with TransferLocalRef.
			return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (_members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='continueWhile' and count(parameter)=2 and parameter[1][@type='java.util.concurrent.Callable'] and parameter[2][@type='com.facebook.bolts.Continuation']]"
		[Register ("continueWhile", "(Ljava/util/concurrent/Callable;Lcom/facebook/bolts/Continuation;)Lcom/facebook/bolts/Task;", "")]
		public unsafe global::Com.Facebook.Bolts.Task ContinueWhile (global::Java.Util.Concurrent.ICallable predicate, global::Com.Facebook.Bolts.IContinuation continuation)
		{
			// Loop-style chaining: slot 0 carries the predicate Callable and slot 1 the
			// continuation, in the order of the JNI signature, and the returned task represents
			// the whole loop.
			const string __id = "continueWhile.(Ljava/util/concurrent/Callable;Lcom/facebook/bolts/Continuation;)Lcom/facebook/bolts/Task;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				// The predicate is a Callable like the ones given to Call; null is sent as Java
				// null.
				__args [0] = new JniArgumentValue ((predicate == null) ? IntPtr.Zero : ((global::Java.Lang.Object) predicate).Handle);
				__args [1] = new JniArgumentValue ((continuation == null) ? IntPtr.Zero : ((global::Java.Lang.Object) continuation).Handle);
				// An instance call, so the loop is attached to this task's Java object; _members
				// looks the method up by the __id key given above.
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (predicate);
				// Both the predicate and the continuation stay reachable until Java returns,
				// because Java can keep using them after this call and this peer should not vanish
				// mid-call.
				GC.KeepAlive (continuation);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='continueWhile' and count(parameter)=3 and parameter[1][@type='java.util.concurrent.Callable'] and parameter[2][@type='com.facebook.bolts.Continuation'] and parameter[3][@type='com.facebook.bolts.CancellationToken']]"
		[Register ("continueWhile", "(Ljava/util/concurrent/Callable;Lcom/facebook/bolts/Continuation;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;", "")]
		public unsafe global::Com.Facebook.Bolts.Task ContinueWhile (global::Java.Util.Concurrent.ICallable predicate, global::Com.Facebook.Bolts.IContinuation continuation, global::Com.Facebook.Bolts.CancellationToken ct)
		{
			// Adds a cancellation token as the third parameter; slots run predicate, continuation,
			// token.
			const string __id = "continueWhile.(Ljava/util/concurrent/Callable;Lcom/facebook/bolts/Continuation;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;";
			try {
				// Three slots for the three parameters in the signature; for example, dropping the
				// token and passing only two would not match this Java method.
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue ((predicate == null) ? IntPtr.Zero : ((global::Java.Lang.Object) predicate).Handle);
				__args [1] = new JniArgumentValue ((continuation == null) ? IntPtr.Zero : ((global::Java.Lang.Object) continuation).Handle);
				// Slot 2 is the token; null means no token is passed.
				__args [2] = new JniArgumentValue ((ct == null) ? IntPtr.Zero : ((global::Java.Lang.Object) ct).Handle);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (predicate);
				GC.KeepAlive (continuation);
				GC.KeepAlive (ct);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='continueWhile' and count(parameter)=4 and parameter[1][@type='java.util.concurrent.Callable'] and parameter[2][@type='com.facebook.bolts.Continuation'] and parameter[3][@type='java.util.concurrent.Executor'] and parameter[4][@type='com.facebook.bolts.CancellationToken']]"
		[Register ("continueWhile", "(Ljava/util/concurrent/Callable;Lcom/facebook/bolts/Continuation;Ljava/util/concurrent/Executor;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;", "")]
		public unsafe global::Com.Facebook.Bolts.Task ContinueWhile (global::Java.Util.Concurrent.ICallable predicate, global::Com.Facebook.Bolts.IContinuation continuation, global::Java.Util.Concurrent.IExecutor executor, global::Com.Facebook.Bolts.CancellationToken ct)
		{
			// Widest ContinueWhile overload: predicate, continuation, executor, token in slots 0
			// to 3. For example, UiThreadExecutor in slot 2 asks Java to use that executor for
			// this loop.
			const string __id = "continueWhile.(Ljava/util/concurrent/Callable;Lcom/facebook/bolts/Continuation;Ljava/util/concurrent/Executor;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;";
			try {
				// Four slots, matching the four reference parameters in the signature.
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue ((predicate == null) ? IntPtr.Zero : ((global::Java.Lang.Object) predicate).Handle);
				__args [1] = new JniArgumentValue ((continuation == null) ? IntPtr.Zero : ((global::Java.Lang.Object) continuation).Handle);
				// The executor sits in slot 2 and the token in slot 3 because the Java signature
				// lists Executor before CancellationToken, even though the shorter overload puts
				// the token in slot 2.
				__args [2] = new JniArgumentValue ((executor == null) ? IntPtr.Zero : ((global::Java.Lang.Object) executor).Handle);
				__args [3] = new JniArgumentValue ((ct == null) ? IntPtr.Zero : ((global::Java.Lang.Object) ct).Handle);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (predicate);
				GC.KeepAlive (continuation);
				GC.KeepAlive (executor);
				// All four peers are kept alive through the call, in the finally block, so an
				// exception from Java does not skip it.
				GC.KeepAlive (ct);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='continueWith' and count(parameter)=1 and parameter[1][@type='com.facebook.bolts.Continuation']]"
		[Register ("continueWith", "(Lcom/facebook/bolts/Continuation;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TContinuationResult"})]
		public unsafe global::Com.Facebook.Bolts.Task ContinueWith (global::Com.Facebook.Bolts.IContinuation continuation)
		{
			// Instance chaining call: the continuation is handed to Java and the returned Task
			// peer stands for the continuation's outcome, separate from this task.
			const string __id = "continueWith.(Lcom/facebook/bolts/Continuation;)Lcom/facebook/bolts/Task;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A single slot carries the continuation's peer handle; the continuation interface
				// is a Java type, so managed implementations cross through their own peers.
				__args [0] = new JniArgumentValue ((continuation == null) ? IntPtr.Zero : ((global::Java.Lang.Object) continuation).Handle);
				// The call targets this task's Java object without virtual dispatch, which is fine
				// because the class is sealed and has no managed overrides.
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Keeps the continuation reachable until the Java method returns, which covers
				// this call only; after that Java holds its own reference.
				GC.KeepAlive (continuation);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='continueWith' and count(parameter)=2 and parameter[1][@type='com.facebook.bolts.Continuation'] and parameter[2][@type='com.facebook.bolts.CancellationToken']]"
		[Register ("continueWith", "(Lcom/facebook/bolts/Continuation;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TContinuationResult"})]
		public unsafe global::Com.Facebook.Bolts.Task ContinueWith (global::Com.Facebook.Bolts.IContinuation continuation, global::Com.Facebook.Bolts.CancellationToken ct)
		{
			// ContinueWith with a token in the second slot; the token is passed by handle, null
			// meaning none.
			const string __id = "continueWith.(Lcom/facebook/bolts/Continuation;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((continuation == null) ? IntPtr.Zero : ((global::Java.Lang.Object) continuation).Handle);
				__args [1] = new JniArgumentValue ((ct == null) ? IntPtr.Zero : ((global::Java.Lang.Object) ct).Handle);
				// The same instance-call path as the one-argument form; only the __id key and the
				// buffer size differ.
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (continuation);
				GC.KeepAlive (ct);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='continueWith' and count(parameter)=2 and parameter[1][@type='com.facebook.bolts.Continuation'] and parameter[2][@type='java.util.concurrent.Executor']]"
		[Register ("continueWith", "(Lcom/facebook/bolts/Continuation;Ljava/util/concurrent/Executor;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TContinuationResult"})]
		public unsafe global::Com.Facebook.Bolts.Task ContinueWith (global::Com.Facebook.Bolts.IContinuation continuation, global::Java.Util.Concurrent.IExecutor executor)
		{
			// ContinueWith with an executor in the second slot, letting the caller choose where
			// the continuation runs, such as the UiThreadExecutor static value.
			const string __id = "continueWith.(Lcom/facebook/bolts/Continuation;Ljava/util/concurrent/Executor;)Lcom/facebook/bolts/Task;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((continuation == null) ? IntPtr.Zero : ((global::Java.Lang.Object) continuation).Handle);
				// Slot 1 carries the executor; its peer handle is sent unchanged, with null mapped
				// to Java null.
				__args [1] = new JniArgumentValue ((executor == null) ? IntPtr.Zero : ((global::Java.Lang.Object) executor).Handle);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (continuation);
				GC.KeepAlive (executor);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='continueWith' and count(parameter)=3 and parameter[1][@type='com.facebook.bolts.Continuation'] and parameter[2][@type='java.util.concurrent.Executor'] and parameter[3][@type='com.facebook.bolts.CancellationToken']]"
		[Register ("continueWith", "(Lcom/facebook/bolts/Continuation;Ljava/util/concurrent/Executor;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TContinuationResult"})]
		public unsafe global::Com.Facebook.Bolts.Task ContinueWith (global::Com.Facebook.Bolts.IContinuation continuation, global::Java.Util.Concurrent.IExecutor executor, global::Com.Facebook.Bolts.CancellationToken ct)
		{
			// Three-argument ContinueWith: continuation, executor and token in that order,
			// matching the JNI signature.
			const string __id = "continueWith.(Lcom/facebook/bolts/Continuation;Ljava/util/concurrent/Executor;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue ((continuation == null) ? IntPtr.Zero : ((global::Java.Lang.Object) continuation).Handle);
				__args [1] = new JniArgumentValue ((executor == null) ? IntPtr.Zero : ((global::Java.Lang.Object) executor).Handle);
				// The token goes last in slot 2, just as in the widest Call overload.
				__args [2] = new JniArgumentValue ((ct == null) ? IntPtr.Zero : ((global::Java.Lang.Object) ct).Handle);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (continuation);
				GC.KeepAlive (executor);
				// Three KeepAlive calls, one for each managed argument read by Java.
				GC.KeepAlive (ct);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='continueWithTask' and count(parameter)=1 and parameter[1][@type='com.facebook.bolts.Continuation']]"
		[Register ("continueWithTask", "(Lcom/facebook/bolts/Continuation;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TContinuationResult"})]
		public unsafe global::Com.Facebook.Bolts.Task ContinueWithTask (global::Com.Facebook.Bolts.IContinuation continuation)
		{
			// Same shape as ContinueWith but bound to the Java continueWithTask method; the __id
			// key and the Register signature together select that method.
			const string __id = "continueWithTask.(Lcom/facebook/bolts/Continuation;)Lcom/facebook/bolts/Task;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((continuation == null) ? IntPtr.Zero : ((global::Java.Lang.Object) continuation).Handle);
				// The returned peer is the task Java builds for this chain, wrapped from the local
				// reference Java returns.
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (continuation);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='continueWithTask' and count(parameter)=2 and parameter[1][@type='com.facebook.bolts.Continuation'] and parameter[2][@type='com.facebook.bolts.CancellationToken']]"
		[Register ("continueWithTask", "(Lcom/facebook/bolts/Continuation;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TContinuationResult"})]
		public unsafe global::Com.Facebook.Bolts.Task ContinueWithTask (global::Com.Facebook.Bolts.IContinuation continuation, global::Com.Facebook.Bolts.CancellationToken ct)
		{
			// ContinueWithTask with a token in slot 1; null passes no token.
			const string __id = "continueWithTask.(Lcom/facebook/bolts/Continuation;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((continuation == null) ? IntPtr.Zero : ((global::Java.Lang.Object) continuation).Handle);
				__args [1] = new JniArgumentValue ((ct == null) ? IntPtr.Zero : ((global::Java.Lang.Object) ct).Handle);
				// Instance call on this task; the result is adopted by GetObject just like every
				// other task returned in this class.
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (continuation);
				GC.KeepAlive (ct);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='continueWithTask' and count(parameter)=2 and parameter[1][@type='com.facebook.bolts.Continuation'] and parameter[2][@type='java.util.concurrent.Executor']]"
		[Register ("continueWithTask", "(Lcom/facebook/bolts/Continuation;Ljava/util/concurrent/Executor;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TContinuationResult"})]
		public unsafe global::Com.Facebook.Bolts.Task ContinueWithTask (global::Com.Facebook.Bolts.IContinuation continuation, global::Java.Util.Concurrent.IExecutor executor)
		{
			// ContinueWithTask with an executor in slot 1, using the executor-before-token order
			// of the Java signature.
			const string __id = "continueWithTask.(Lcom/facebook/bolts/Continuation;Ljava/util/concurrent/Executor;)Lcom/facebook/bolts/Task;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((continuation == null) ? IntPtr.Zero : ((global::Java.Lang.Object) continuation).Handle);
				// A null executor is passed as Java null, and what the Java method does with it is
				// up to Java.
				__args [1] = new JniArgumentValue ((executor == null) ? IntPtr.Zero : ((global::Java.Lang.Object) executor).Handle);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (continuation);
				GC.KeepAlive (executor);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='continueWithTask' and count(parameter)=3 and parameter[1][@type='com.facebook.bolts.Continuation'] and parameter[2][@type='java.util.concurrent.Executor'] and parameter[3][@type='com.facebook.bolts.CancellationToken']]"
		[Register ("continueWithTask", "(Lcom/facebook/bolts/Continuation;Ljava/util/concurrent/Executor;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TContinuationResult"})]
		public unsafe global::Com.Facebook.Bolts.Task ContinueWithTask (global::Com.Facebook.Bolts.IContinuation continuation, global::Java.Util.Concurrent.IExecutor executor, global::Com.Facebook.Bolts.CancellationToken ct)
		{
			// Widest ContinueWithTask overload: continuation, executor, token in slots 0, 1 and 2.
			const string __id = "continueWithTask.(Lcom/facebook/bolts/Continuation;Ljava/util/concurrent/Executor;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue ((continuation == null) ? IntPtr.Zero : ((global::Java.Lang.Object) continuation).Handle);
				__args [1] = new JniArgumentValue ((executor == null) ? IntPtr.Zero : ((global::Java.Lang.Object) executor).Handle);
				// Slot 2 holds the token, the last parameter in the signature.
				__args [2] = new JniArgumentValue ((ct == null) ? IntPtr.Zero : ((global::Java.Lang.Object) ct).Handle);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (continuation);
				GC.KeepAlive (executor);
				// The token peer is kept alive together with the other two until the call ends.
				GC.KeepAlive (ct);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='delay' and count(parameter)=1 and parameter[1][@type='long']]"
		[Register ("delay", "(J)Lcom/facebook/bolts/Task;", "")]
		public static unsafe global::Com.Facebook.Bolts.Task Delay (long delay)
		{
			// The only argument is a primitive long, so there is no peer to keep alive, no
			// reference to delete and therefore no try/finally.
			const string __id = "delay.(J)Lcom/facebook/bolts/Task;";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// The value crosses unchanged as a 64-bit jlong: passing 500 puts 500 in the slot. Its
			// unit and any range check belong to the Java method.
			__args [0] = new JniArgumentValue (delay);
			// Static call; the returned task reference goes straight into GetObject, which adopts
			// the local reference.
			return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (_members.StaticMethods.InvokeObjectMethod (__id, __args).Handle, JniHandleOwnership.TransferLocalRef);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='delay' and count(parameter)=2 and parameter[1][@type='long'] and parameter[2][@type='com.facebook.bolts.CancellationToken']]"
		[Register ("delay", "(JLcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;", "")]
		public static unsafe global::Com.Facebook.Bolts.Task Delay (long delay, global::Com.Facebook.Bolts.CancellationToken cancellationToken)
		{
			// Delay with a cancellation token; slot 0 is the long and slot 1 the token handle, in
			// the order of the "(JL...)" signature.
			const string __id = "delay.(JLcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				// The long goes in unchanged; a JniArgumentValue can hold either a primitive or a
				// handle, so one buffer can mix both kinds.
				__args [0] = new JniArgumentValue (delay);
				// The token's handle, or zero for null, fills slot 1.
				__args [1] = new JniArgumentValue ((cancellationToken == null) ? IntPtr.Zero : ((global::Java.Lang.Object) cancellationToken).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Only the token needs KeepAlive; the long has no managed object behind it.
				GC.KeepAlive (cancellationToken);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='forError' and count(parameter)=1 and parameter[1][@type='java.lang.Exception']]"
		[Register ("forError", "(Ljava/lang/Exception;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TResult"})]
		public static unsafe global::Com.Facebook.Bolts.Task ForError (global::Java.Lang.Exception error)
		{
			// Static factory taking an exception; the returned task peer wraps whatever Java
			// builds from it.
			const string __id = "forError.(Ljava/lang/Exception;)Lcom/facebook/bolts/Task;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// The exception is cast to Throwable to reach its handle, since
				// Java.Lang.Exception derives from Throwable; null is sent as Java null.
				__args [0] = new JniArgumentValue ((error == null) ? IntPtr.Zero : ((global::Java.Lang.Throwable) error).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				// The new task reference is adopted by GetObject with TransferLocalRef.
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Keeps the managed exception peer alive until Java has read its handle.
				GC.KeepAlive (error);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='forResult' and count(parameter)=1 and parameter[1][@type='java.lang.Object']]"
		[Register ("forResult", "(Ljava/lang/Object;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TResult"})]
		public static unsafe global::Com.Facebook.Bolts.Task ForResult (global::Java.Lang.Object value)
		{
			// Static factory taking any Java object as the value; unlike the other reference
			// arguments it is converted with JNIEnv.ToLocalJniHandle rather than by reading
			// .Handle.
			const string __id = "forResult.(Ljava/lang/Object;)Lcom/facebook/bolts/Task;";
			// ToLocalJniHandle makes a new local reference for the value before the try block;
			// this method owns it and must delete it.
			IntPtr native_value = JNIEnv.ToLocalJniHandle (value);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// The fresh local reference, not the peer's own handle, fills the single slot.
				__args [0] = new JniArgumentValue (native_value);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				// The returned task is wrapped before the finally runs, so deleting the argument
				// reference afterwards does not affect the result.
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Deletes the local reference made above, in finally, so it is released whether or
				// not the Java call throws; leaving it would use up the thread's limited supply of
				// local references in long loops.
				JNIEnv.DeleteLocalRef (native_value);
				// Also keeps the managed value alive until after the call, on top of deleting the
				// temporary reference.
				GC.KeepAlive (value);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='makeVoid' and count(parameter)=0]"
		[Register ("makeVoid", "()Lcom/facebook/bolts/Task;", "")]
		public unsafe global::Com.Facebook.Bolts.Task MakeVoid ()
		{
			// Instance call with no arguments and no try/finally; the Java method returns a Task,
			// so the result is wrapped like any other returned task.
			const string __id = "makeVoid.()Lcom/facebook/bolts/Task;";
			// The local reference returned by the call is adopted by GetObject with
			// TransferLocalRef.
			return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (_members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='onSuccess' and count(parameter)=1 and parameter[1][@type='com.facebook.bolts.Continuation']]"
		[Register ("onSuccess", "(Lcom/facebook/bolts/Continuation;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TContinuationResult"})]
		public unsafe global::Com.Facebook.Bolts.Task OnSuccess (global::Com.Facebook.Bolts.IContinuation continuation)
		{
			// Chains a continuation through the Java onSuccess method; like ContinueWith, it
			// returns a new Task peer and leaves this one unchanged.
			const string __id = "onSuccess.(Lcom/facebook/bolts/Continuation;)Lcom/facebook/bolts/Task;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// The continuation is passed by handle, with null as Java null.
				__args [0] = new JniArgumentValue ((continuation == null) ? IntPtr.Zero : ((global::Java.Lang.Object) continuation).Handle);
				// Called on this task's Java object; the result comes back as a local reference
				// for GetObject.
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (continuation);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='onSuccess' and count(parameter)=2 and parameter[1][@type='com.facebook.bolts.Continuation'] and parameter[2][@type='com.facebook.bolts.CancellationToken']]"
		[Register ("onSuccess", "(Lcom/facebook/bolts/Continuation;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TContinuationResult"})]
		public unsafe global::Com.Facebook.Bolts.Task OnSuccess (global::Com.Facebook.Bolts.IContinuation continuation, global::Com.Facebook.Bolts.CancellationToken ct)
		{
			// onSuccess with a token in slot 1.
			const string __id = "onSuccess.(Lcom/facebook/bolts/Continuation;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((continuation == null) ? IntPtr.Zero : ((global::Java.Lang.Object) continuation).Handle);
				__args [1] = new JniArgumentValue ((ct == null) ? IntPtr.Zero : ((global::Java.Lang.Object) ct).Handle);
				// Same call path as the one-argument form, differing only in the __id key and
				// buffer size.
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (continuation);
				GC.KeepAlive (ct);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='onSuccess' and count(parameter)=2 and parameter[1][@type='com.facebook.bolts.Continuation'] and parameter[2][@type='java.util.concurrent.Executor']]"
		[Register ("onSuccess", "(Lcom/facebook/bolts/Continuation;Ljava/util/concurrent/Executor;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TContinuationResult"})]
		public unsafe global::Com.Facebook.Bolts.Task OnSuccess (global::Com.Facebook.Bolts.IContinuation continuation, global::Java.Util.Concurrent.IExecutor executor)
		{
			// onSuccess with an executor in slot 1.
			const string __id = "onSuccess.(Lcom/facebook/bolts/Continuation;Ljava/util/concurrent/Executor;)Lcom/facebook/bolts/Task;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((continuation == null) ? IntPtr.Zero : ((global::Java.Lang.Object) continuation).Handle);
				__args [1] = new JniArgumentValue ((executor == null) ? IntPtr.Zero : ((global::Java.Lang.Object) executor).Handle);
				// The executor handle is read by Java during this call, which is why it is kept
				// alive in the finally below.
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (continuation);
				GC.KeepAlive (executor);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='onSuccess' and count(parameter)=3 and parameter[1][@type='com.facebook.bolts.Continuation'] and parameter[2][@type='java.util.concurrent.Executor'] and parameter[3][@type='com.facebook.bolts.CancellationToken']]"
		[Register ("onSuccess", "(Lcom/facebook/bolts/Continuation;Ljava/util/concurrent/Executor;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TContinuationResult"})]
		public unsafe global::Com.Facebook.Bolts.Task OnSuccess (global::Com.Facebook.Bolts.IContinuation continuation, global::Java.Util.Concurrent.IExecutor executor, global::Com.Facebook.Bolts.CancellationToken ct)
		{
			// Widest onSuccess overload: continuation, executor, token in slots 0, 1 and 2.
			const string __id = "onSuccess.(Lcom/facebook/bolts/Continuation;Ljava/util/concurrent/Executor;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue ((continuation == null) ? IntPtr.Zero : ((global::Java.Lang.Object) continuation).Handle);
				__args [1] = new JniArgumentValue ((executor == null) ? IntPtr.Zero : ((global::Java.Lang.Object) executor).Handle);
				// The token is last, following the executor-before-token order used by every
				// three-argument chaining overload here.
				__args [2] = new JniArgumentValue ((ct == null) ? IntPtr.Zero : ((global::Java.Lang.Object) ct).Handle);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (continuation);
				GC.KeepAlive (executor);
				GC.KeepAlive (ct);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='onSuccessTask' and count(parameter)=1 and parameter[1][@type='com.facebook.bolts.Continuation']]"
		[Register ("onSuccessTask", "(Lcom/facebook/bolts/Continuation;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TContinuationResult"})]
		public unsafe global::Com.Facebook.Bolts.Task OnSuccessTask (global::Com.Facebook.Bolts.IContinuation continuation)
		{
			// Chains through the Java onSuccessTask method; the signature differs from onSuccess
			// only in the method name, so the __id key alone selects between the two.
			const string __id = "onSuccessTask.(Lcom/facebook/bolts/Continuation;)Lcom/facebook/bolts/Task;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((continuation == null) ? IntPtr.Zero : ((global::Java.Lang.Object) continuation).Handle);
				// Instance call; the returned Java task is adopted by GetObject.
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (continuation);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='onSuccessTask' and count(parameter)=2 and parameter[1][@type='com.facebook.bolts.Continuation'] and parameter[2][@type='com.facebook.bolts.CancellationToken']]"
		[Register ("onSuccessTask", "(Lcom/facebook/bolts/Continuation;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TContinuationResult"})]
		public unsafe global::Com.Facebook.Bolts.Task OnSuccessTask (global::Com.Facebook.Bolts.IContinuation continuation, global::Com.Facebook.Bolts.CancellationToken ct)
		{
			// onSuccessTask with a token in slot 1.
			const string __id = "onSuccessTask.(Lcom/facebook/bolts/Continuation;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((continuation == null) ? IntPtr.Zero : ((global::Java.Lang.Object) continuation).Handle);
				__args [1] = new JniArgumentValue ((ct == null) ? IntPtr.Zero : ((global::Java.Lang.Object) ct).Handle);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				// The returned reference is wrapped inside try, so the finally below runs only
				// after the peer exists.
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (continuation);
				GC.KeepAlive (ct);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='onSuccessTask' and count(parameter)=2 and parameter[1][@type='com.facebook.bolts.Continuation'] and parameter[2][@type='java.util.concurrent.Executor']]"
		[Register ("onSuccessTask", "(Lcom/facebook/bolts/Continuation;Ljava/util/concurrent/Executor;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TContinuationResult"})]
		public unsafe global::Com.Facebook.Bolts.Task OnSuccessTask (global::Com.Facebook.Bolts.IContinuation continuation, global::Java.Util.Concurrent.IExecutor executor)
		{
			// onSuccessTask with an executor in slot 1.
			const string __id = "onSuccessTask.(Lcom/facebook/bolts/Continuation;Ljava/util/concurrent/Executor;)Lcom/facebook/bolts/Task;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((continuation == null) ? IntPtr.Zero : ((global::Java.Lang.Object) continuation).Handle);
				__args [1] = new JniArgumentValue ((executor == null) ? IntPtr.Zero : ((global::Java.Lang.Object) executor).Handle);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				// Result adoption as in the other chaining methods; a Java null result would come
				// back as a managed null.
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (continuation);
				GC.KeepAlive (executor);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='onSuccessTask' and count(parameter)=3 and parameter[1][@type='com.facebook.bolts.Continuation'] and parameter[2][@type='java.util.concurrent.Executor'] and parameter[3][@type='com.facebook.bolts.CancellationToken']]"
		[Register ("onSuccessTask", "(Lcom/facebook/bolts/Continuation;Ljava/util/concurrent/Executor;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TContinuationResult"})]
		public unsafe global::Com.Facebook.Bolts.Task OnSuccessTask (global::Com.Facebook.Bolts.IContinuation continuation, global::Java.Util.Concurrent.IExecutor executor, global::Com.Facebook.Bolts.CancellationToken ct)
		{
			// Widest onSuccessTask overload, with continuation, executor and token in slots 0 to
			// 2.
			const string __id = "onSuccessTask.(Lcom/facebook/bolts/Continuation;Ljava/util/concurrent/Executor;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue ((continuation == null) ? IntPtr.Zero : ((global::Java.Lang.Object) continuation).Handle);
				__args [1] = new JniArgumentValue ((executor == null) ? IntPtr.Zero : ((global::Java.Lang.Object) executor).Handle);
				__args [2] = new JniArgumentValue ((ct == null) ? IntPtr.Zero : ((global::Java.Lang.Object) ct).Handle);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (continuation);
				GC.KeepAlive (executor);
				// All three managed arguments stay reachable until the Java call has returned.
				GC.KeepAlive (ct);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='trySetCancelled' and count(parameter)=0]"
		[Register ("trySetCancelled", "()Z", "")]
		public unsafe bool TrySetCancelled ()
		{
			// No arguments; the Java boolean is returned unchanged, so its meaning, such as
			// whether this call changed the task's state, is decided by the Java method.
			const string __id = "trySetCancelled.()Z";
			// Boolean return means no reference is created and nothing needs releasing.
			return _members.InstanceMethods.InvokeNonvirtualBooleanMethod (__id, this, null);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='trySetError' and count(parameter)=1 and parameter[1][@type='java.lang.Exception']]"
		[Register ("trySetError", "(Ljava/lang/Exception;)Z", "")]
		public unsafe bool TrySetError (global::Java.Lang.Exception error)
		{
			// Completes the task with an error through Java; the exception is passed by handle
			// after a Throwable cast, as in ForError.
			const string __id = "trySetError.(Ljava/lang/Exception;)Z";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((error == null) ? IntPtr.Zero : ((global::Java.Lang.Throwable) error).Handle);
				// The return sits inside try so the finally still keeps the error alive through
				// the call, even though the result is a plain bool.
				return _members.InstanceMethods.InvokeNonvirtualBooleanMethod (__id, this, __args);
			} finally {
				GC.KeepAlive (error);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='trySetResult' and count(parameter)=1 and parameter[1][@type='java.lang.Object']]"
		[Register ("trySetResult", "(Ljava/lang/Object;)Z", "")]
		public unsafe bool TrySetResult (global::Java.Lang.Object result)
		{
			// Completes the task with a value. The value gets a temporary local reference like
			// ForResult, since any Java object can be the result.
			const string __id = "trySetResult.(Ljava/lang/Object;)Z";
			// This new local reference belongs to the method and is deleted in the finally below.
			IntPtr native_result = JNIEnv.ToLocalJniHandle (result);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_result);
				// Java's boolean answer is passed back unchanged to the caller.
				return _members.InstanceMethods.InvokeNonvirtualBooleanMethod (__id, this, __args);
			} finally {
				// Releases the temporary reference in every case, including when the Java call
				// throws.
				JNIEnv.DeleteLocalRef (native_result);
				GC.KeepAlive (result);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='waitForCompletion' and count(parameter)=0]"
		[Register ("waitForCompletion", "()V", "")]
		public unsafe void WaitForCompletion ()
		{
			// Blocks the calling thread inside the Java method until it returns; called on the UI
			// thread, it would hold up that thread for as long as Java waits.
			const string __id = "waitForCompletion.()V";
			// Void instance call with no arguments, so nothing is wrapped or released.
			_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, null);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='waitForCompletion' and count(parameter)=2 and parameter[1][@type='long'] and parameter[2][@type='java.util.concurrent.TimeUnit']]"
		[Register ("waitForCompletion", "(JLjava/util/concurrent/TimeUnit;)Z", "")]
		public unsafe bool WaitForCompletion (long duration, global::Java.Util.Concurrent.TimeUnit timeUnit)
		{
			// Timed wait: slot 0 is the duration as a jlong and slot 1 the TimeUnit peer, and
			// Java's boolean is returned. For example, 2 with TimeUnit.Seconds asks Java to wait
			// for that span.
			const string __id = "waitForCompletion.(JLjava/util/concurrent/TimeUnit;)Z";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				// The duration crosses as a raw 64-bit value; how it is read depends on the
				// TimeUnit in slot 1.
				__args [0] = new JniArgumentValue (duration);
				// TimeUnit is a Java enum peer, so its handle is passed like any other object;
				// null is sent as Java null.
				__args [1] = new JniArgumentValue ((timeUnit == null) ? IntPtr.Zero : ((global::Java.Lang.Object) timeUnit).Handle);
				return _members.InstanceMethods.InvokeNonvirtualBooleanMethod (__id, this, __args);
			} finally {
				// Only the TimeUnit peer needs KeepAlive; the duration is a primitive.
				GC.KeepAlive (timeUnit);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='whenAll' and count(parameter)=1 and parameter[1][@type='java.util.Collection&lt;com.facebook.bolts.Task&lt;?&gt;&gt;']]"
		[Register ("whenAll", "(Ljava/util/Collection;)Lcom/facebook/bolts/Task;", "")]
		public static unsafe global::Com.Facebook.Bolts.Task WhenAll (global::System.Collections.ICollection tasks)
		{
			// Static combinator over a collection of tasks; the managed collection is converted to
			// a Java collection before the call.
			const string __id = "whenAll.(Ljava/util/Collection;)Lcom/facebook/bolts/Task;";
			// JavaCollection.ToLocalJniHandle produces a local reference to a Java collection for
			// the managed one; the method owns that reference and deletes it in finally.
			IntPtr native_tasks = global::Android.Runtime.JavaCollection.ToLocalJniHandle (tasks);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// The Java collection reference, not a managed object, fills the only slot.
				__args [0] = new JniArgumentValue (native_tasks);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				// The combined task comes back as a local reference and is adopted by GetObject.
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Deletes the collection reference made above, whether the call succeeds or
				// throws.
				JNIEnv.DeleteLocalRef (native_tasks);
				// Keeps the managed collection alive through the call, in addition to releasing
				// the Java reference.
				GC.KeepAlive (tasks);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='whenAllResult' and count(parameter)=1 and parameter[1][@type='java.util.Collection&lt;? extends com.facebook.bolts.Task&lt;TResult&gt;&gt;']]"
		[Register ("whenAllResult", "(Ljava/util/Collection;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TResult"})]
		public static unsafe global::Com.Facebook.Bolts.Task WhenAllResult (global::System.Collections.ICollection tasks)
		{
			// Same conversion and call as WhenAll, bound to the Java whenAllResult method; only
			// the __id key differs.
			const string __id = "whenAllResult.(Ljava/util/Collection;)Lcom/facebook/bolts/Task;";
			// A fresh local collection reference is made, passed, and deleted in finally, as in
			// WhenAll.
			IntPtr native_tasks = global::Android.Runtime.JavaCollection.ToLocalJniHandle (tasks);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_tasks);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_tasks);
				GC.KeepAlive (tasks);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='whenAny' and count(parameter)=1 and parameter[1][@type='java.util.Collection&lt;com.facebook.bolts.Task&lt;?&gt;&gt;']]"
		[Register ("whenAny", "(Ljava/util/Collection;)Lcom/facebook/bolts/Task;", "")]
		public static unsafe global::Com.Facebook.Bolts.Task WhenAny (global::System.Collections.ICollection tasks)
		{
			// Uses the same collection handling as WhenAll, bound to the Java whenAny method by
			// its __id key.
			const string __id = "whenAny.(Ljava/util/Collection;)Lcom/facebook/bolts/Task;";
			// The collection is converted from the non-generic ICollection, so the element types
			// are not checked on the managed side before Java receives them.
			IntPtr native_tasks = global::Android.Runtime.JavaCollection.ToLocalJniHandle (tasks);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_tasks);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_tasks);
				GC.KeepAlive (tasks);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task']/method[@name='whenAnyResult' and count(parameter)=1 and parameter[1][@type='java.util.Collection&lt;? extends com.facebook.bolts.Task&lt;TResult&gt;&gt;']]"
		[Register ("whenAnyResult", "(Ljava/util/Collection;)Lcom/facebook/bolts/Task;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"TResult"})]
		public static unsafe global::Com.Facebook.Bolts.Task WhenAnyResult (global::System.Collections.ICollection tasks)
		{
			// Same path again, for the Java whenAnyResult method.
			const string __id = "whenAnyResult.(Ljava/util/Collection;)Lcom/facebook/bolts/Task;";
			IntPtr native_tasks = global::Android.Runtime.JavaCollection.ToLocalJniHandle (tasks);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_tasks);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Releases the temporary collection reference in every case.
				JNIEnv.DeleteLocalRef (native_tasks);
				GC.KeepAlive (tasks);
			}
		}

		// The member table shared by every call in Task. It caches the Java class and resolves
		// method and field IDs by the "name.signature" keys, so each key string must match the
		// Java signature exactly. As a static readonly field it is set up before any static member
		// of the class first runs, even though it is declared near the end.
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/facebook/bolts/Task", typeof (global::Com.Facebook.Bolts.Task));

		// Peer for the nested Java Companion class. It offers the same factories as Task's static
		// methods, but as instance calls, so it needs an existing Companion reference and cannot
		// be constructed from managed code.
		[global::Android.Runtime.Register ("com/facebook/bolts/Task$Companion", DoNotGenerateAcw=true)]
		public sealed class Companion : global::Java.Lang.Object {
			/// <summary>
			/// Hides the inherited class_ref with the Companion class handle from this nested
			/// type's own _members, not Task's.
			/// </summary>
			internal static new IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			/// <summary>
			/// Returns the Companion member table, so lookups made through this peer find the
			/// Companion's methods and not Task's static ones.
			/// </summary>
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Threshold class and type refer to the Companion binding, read from the same table.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Like Task's constructor, this only wraps an existing Java reference; transfer says
			/// who owns the handle.
			/// </summary>
			internal Companion (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task.Companion']/method[@name='call' and count(parameter)=1 and parameter[1][@type='java.util.concurrent.Callable']]"
			[Register ("call", "(Ljava/util/concurrent/Callable;)Lcom/facebook/bolts/Task;", "")]
			[global::Java.Interop.JavaTypeParameters (new string [] {"TResult"})]
			public unsafe global::Com.Facebook.Bolts.Task Call (global::Java.Util.Concurrent.ICallable callable)
			{
				// Instance counterpart of Task.Call(callable): same key and argument handling, but
				// invoked on this Companion object through InstanceMethods rather than on the
				// class through StaticMethods.
				const string __id = "call.(Ljava/util/concurrent/Callable;)Lcom/facebook/bolts/Task;";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue ((callable == null) ? IntPtr.Zero : ((global::Java.Lang.Object) callable).Handle);
					// Nonvirtual instance call on the Companion object; the Task it returns is
					// adopted by GetObject.
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
					return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					GC.KeepAlive (callable);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task.Companion']/method[@name='call' and count(parameter)=2 and parameter[1][@type='java.util.concurrent.Callable'] and parameter[2][@type='com.facebook.bolts.CancellationToken']]"
			[Register ("call", "(Ljava/util/concurrent/Callable;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;", "")]
			[global::Java.Interop.JavaTypeParameters (new string [] {"TResult"})]
			public unsafe global::Com.Facebook.Bolts.Task Call (global::Java.Util.Concurrent.ICallable callable, global::Com.Facebook.Bolts.CancellationToken ct)
			{
				// Callable plus token, in slots 0 and 1, as in Task's matching static overload.
				const string __id = "call.(Ljava/util/concurrent/Callable;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [2];
					__args [0] = new JniArgumentValue ((callable == null) ? IntPtr.Zero : ((global::Java.Lang.Object) callable).Handle);
					__args [1] = new JniArgumentValue ((ct == null) ? IntPtr.Zero : ((global::Java.Lang.Object) ct).Handle);
					// Same instance-call path; only the key and buffer size differ from the
					// one-argument form.
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
					return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					GC.KeepAlive (callable);
					GC.KeepAlive (ct);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task.Companion']/method[@name='call' and count(parameter)=2 and parameter[1][@type='java.util.concurrent.Callable'] and parameter[2][@type='java.util.concurrent.Executor']]"
			[Register ("call", "(Ljava/util/concurrent/Callable;Ljava/util/concurrent/Executor;)Lcom/facebook/bolts/Task;", "")]
			[global::Java.Interop.JavaTypeParameters (new string [] {"TResult"})]
			public unsafe global::Com.Facebook.Bolts.Task Call (global::Java.Util.Concurrent.ICallable callable, global::Java.Util.Concurrent.IExecutor executor)
			{
				// Callable plus executor in slots 0 and 1.
				const string __id = "call.(Ljava/util/concurrent/Callable;Ljava/util/concurrent/Executor;)Lcom/facebook/bolts/Task;";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [2];
					__args [0] = new JniArgumentValue ((callable == null) ? IntPtr.Zero : ((global::Java.Lang.Object) callable).Handle);
					__args [1] = new JniArgumentValue ((executor == null) ? IntPtr.Zero : ((global::Java.Lang.Object) executor).Handle);
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
					// The returned task reference is adopted by GetObject before the finally runs.
					return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					GC.KeepAlive (callable);
					GC.KeepAlive (executor);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task.Companion']/method[@name='call' and count(parameter)=3 and parameter[1][@type='java.util.concurrent.Callable'] and parameter[2][@type='java.util.concurrent.Executor'] and parameter[3][@type='com.facebook.bolts.CancellationToken']]"
			[Register ("call", "(Ljava/util/concurrent/Callable;Ljava/util/concurrent/Executor;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;", "")]
			[global::Java.Interop.JavaTypeParameters (new string [] {"TResult"})]
			public unsafe global::Com.Facebook.Bolts.Task Call (global::Java.Util.Concurrent.ICallable callable, global::Java.Util.Concurrent.IExecutor executor, global::Com.Facebook.Bolts.CancellationToken ct)
			{
				// Callable, executor and token in slots 0, 1 and 2.
				const string __id = "call.(Ljava/util/concurrent/Callable;Ljava/util/concurrent/Executor;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [3];
					__args [0] = new JniArgumentValue ((callable == null) ? IntPtr.Zero : ((global::Java.Lang.Object) callable).Handle);
					__args [1] = new JniArgumentValue ((executor == null) ? IntPtr.Zero : ((global::Java.Lang.Object) executor).Handle);
					__args [2] = new JniArgumentValue ((ct == null) ? IntPtr.Zero : ((global::Java.Lang.Object) ct).Handle);
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
					// The result is wrapped inside try so that all three KeepAlive calls run after
					// the peer exists.
					return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					GC.KeepAlive (callable);
					GC.KeepAlive (executor);
					GC.KeepAlive (ct);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task.Companion']/method[@name='callInBackground' and count(parameter)=1 and parameter[1][@type='java.util.concurrent.Callable']]"
			[Register ("callInBackground", "(Ljava/util/concurrent/Callable;)Lcom/facebook/bolts/Task;", "")]
			[global::Java.Interop.JavaTypeParameters (new string [] {"TResult"})]
			public unsafe global::Com.Facebook.Bolts.Task CallInBackground (global::Java.Util.Concurrent.ICallable callable)
			{
				// Instance counterpart of Task.CallInBackground(callable).
				const string __id = "callInBackground.(Ljava/util/concurrent/Callable;)Lcom/facebook/bolts/Task;";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue ((callable == null) ? IntPtr.Zero : ((global::Java.Lang.Object) callable).Handle);
					// Called on the Companion object; the new task is wrapped from the returned
					// local reference.
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
					return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					GC.KeepAlive (callable);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task.Companion']/method[@name='callInBackground' and count(parameter)=2 and parameter[1][@type='java.util.concurrent.Callable'] and parameter[2][@type='com.facebook.bolts.CancellationToken']]"
			[Register ("callInBackground", "(Ljava/util/concurrent/Callable;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;", "")]
			[global::Java.Interop.JavaTypeParameters (new string [] {"TResult"})]
			public unsafe global::Com.Facebook.Bolts.Task CallInBackground (global::Java.Util.Concurrent.ICallable callable, global::Com.Facebook.Bolts.CancellationToken ct)
			{
				// CallInBackground with a token in slot 1.
				const string __id = "callInBackground.(Ljava/util/concurrent/Callable;Lcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [2];
					__args [0] = new JniArgumentValue ((callable == null) ? IntPtr.Zero : ((global::Java.Lang.Object) callable).Handle);
					__args [1] = new JniArgumentValue ((ct == null) ? IntPtr.Zero : ((global::Java.Lang.Object) ct).Handle);
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
					// The result is adopted as in the other Companion factories.
					return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					GC.KeepAlive (callable);
					GC.KeepAlive (ct);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task.Companion']/method[@name='cancelled' and count(parameter)=0]"
			[Register ("cancelled", "()Lcom/facebook/bolts/Task;", "")]
			[global::Java.Interop.JavaTypeParameters (new string [] {"TResult"})]
			public unsafe global::Com.Facebook.Bolts.Task Cancelled ()
			{
				// No arguments, so, as in Task.Cancelled, there is no buffer and no finally.
				const string __id = "cancelled.()Lcom/facebook/bolts/Task;";
				// The Companion object is the target of the call; the returned task is adopted by
				// GetObject.
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (_members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task.Companion']/method[@name='delay' and count(parameter)=1 and parameter[1][@type='long']]"
			[Register ("delay", "(J)Lcom/facebook/bolts/Task;", "")]
			public unsafe global::Com.Facebook.Bolts.Task Delay (long delay)
			{
				// Primitive-only argument, so no try/finally, matching Task.Delay(long).
				const string __id = "delay.(J)Lcom/facebook/bolts/Task;";
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// The long goes into the slot unchanged, such as 500 staying 500.
				__args [0] = new JniArgumentValue (delay);
				// Invoked on this Companion object and wrapped in a single expression.
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (_members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args).Handle, JniHandleOwnership.TransferLocalRef);
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task.Companion']/method[@name='delay' and count(parameter)=2 and parameter[1][@type='long'] and parameter[2][@type='com.facebook.bolts.CancellationToken']]"
			[Register ("delay", "(JLcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;", "")]
			public unsafe global::Com.Facebook.Bolts.Task Delay (long delay, global::Com.Facebook.Bolts.CancellationToken cancellationToken)
			{
				// Delay with a token; slot 0 is the long and slot 1 the token.
				const string __id = "delay.(JLcom/facebook/bolts/CancellationToken;)Lcom/facebook/bolts/Task;";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [2];
					__args [0] = new JniArgumentValue (delay);
					// The token's handle, or zero for null, fills slot 1.
					__args [1] = new JniArgumentValue ((cancellationToken == null) ? IntPtr.Zero : ((global::Java.Lang.Object) cancellationToken).Handle);
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
					return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					// Only the token peer needs to be kept alive.
					GC.KeepAlive (cancellationToken);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task.Companion']/method[@name='forError' and count(parameter)=1 and parameter[1][@type='java.lang.Exception']]"
			[Register ("forError", "(Ljava/lang/Exception;)Lcom/facebook/bolts/Task;", "")]
			[global::Java.Interop.JavaTypeParameters (new string [] {"TResult"})]
			public unsafe global::Com.Facebook.Bolts.Task ForError (global::Java.Lang.Exception error)
			{
				// Instance counterpart of Task.ForError; the exception is passed via its Throwable
				// handle.
				const string __id = "forError.(Ljava/lang/Exception;)Lcom/facebook/bolts/Task;";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue ((error == null) ? IntPtr.Zero : ((global::Java.Lang.Throwable) error).Handle);
					// Called on the Companion object; the task it returns is adopted.
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
					return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					// Keeps the exception peer alive through the call.
					GC.KeepAlive (error);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task.Companion']/method[@name='forResult' and count(parameter)=1 and parameter[1][@type='java.lang.Object']]"
			[Register ("forResult", "(Ljava/lang/Object;)Lcom/facebook/bolts/Task;", "")]
			[global::Java.Interop.JavaTypeParameters (new string [] {"TResult"})]
			public unsafe global::Com.Facebook.Bolts.Task ForResult (global::Java.Lang.Object value)
			{
				// Instance counterpart of Task.ForResult, using the same temporary local reference
				// for the value.
				const string __id = "forResult.(Ljava/lang/Object;)Lcom/facebook/bolts/Task;";
				// Local reference owned by this method and released in finally.
				IntPtr native_value = JNIEnv.ToLocalJniHandle (value);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_value);
					// Invoked on the Companion object with the temporary reference as its only
					// argument.
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
					return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					// Deletes the temporary reference even if the call throws.
					JNIEnv.DeleteLocalRef (native_value);
					GC.KeepAlive (value);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task.Companion']/method[@name='whenAll' and count(parameter)=1 and parameter[1][@type='java.util.Collection&lt;com.facebook.bolts.Task&lt;?&gt;&gt;']]"
			[Register ("whenAll", "(Ljava/util/Collection;)Lcom/facebook/bolts/Task;", "")]
			public unsafe global::Com.Facebook.Bolts.Task WhenAll (global::System.Collections.Generic.ICollection<global::Com.Facebook.Bolts.Task> tasks)
			{
				// Unlike Task.WhenAll, this overload takes a generic ICollection of Task, so the
				// compiler checks the element type before Java sees the collection.
				const string __id = "whenAll.(Ljava/util/Collection;)Lcom/facebook/bolts/Task;";
				// The generic JavaCollection of Task converts the managed collection into a local
				// Java collection reference, which this method deletes in finally.
				IntPtr native_tasks = global::Android.Runtime.JavaCollection<global::Com.Facebook.Bolts.Task>.ToLocalJniHandle (tasks);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_tasks);
					// The Companion object is the target; the combined task is adopted by
					// GetObject.
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
					return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					// Releases the collection reference in every case.
					JNIEnv.DeleteLocalRef (native_tasks);
					GC.KeepAlive (tasks);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task.Companion']/method[@name='whenAllResult' and count(parameter)=1 and parameter[1][@type='java.util.Collection&lt;? extends com.facebook.bolts.Task&lt;TResult&gt;&gt;']]"
			[Register ("whenAllResult", "(Ljava/util/Collection;)Lcom/facebook/bolts/Task;", "")]
			[global::Java.Interop.JavaTypeParameters (new string [] {"TResult"})]
			public unsafe global::Com.Facebook.Bolts.Task WhenAllResult (global::System.Collections.ICollection tasks)
			{
				// Takes the non-generic ICollection, as Task.WhenAllResult does, unlike this
				// class's generic WhenAll.
				const string __id = "whenAllResult.(Ljava/util/Collection;)Lcom/facebook/bolts/Task;";
				// Non-generic conversion to a local Java collection reference, deleted in finally.
				IntPtr native_tasks = global::Android.Runtime.JavaCollection.ToLocalJniHandle (tasks);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_tasks);
					// Instance call on the Companion object.
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
					return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					// Releases the temporary collection reference.
					JNIEnv.DeleteLocalRef (native_tasks);
					GC.KeepAlive (tasks);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task.Companion']/method[@name='whenAny' and count(parameter)=1 and parameter[1][@type='java.util.Collection&lt;com.facebook.bolts.Task&lt;?&gt;&gt;']]"
			[Register ("whenAny", "(Ljava/util/Collection;)Lcom/facebook/bolts/Task;", "")]
			public unsafe global::Com.Facebook.Bolts.Task WhenAny (global::System.Collections.Generic.ICollection<global::Com.Facebook.Bolts.Task> tasks)
			{
				// Generic-collection form, like this class's WhenAll, bound to the Java whenAny
				// method.
				const string __id = "whenAny.(Ljava/util/Collection;)Lcom/facebook/bolts/Task;";
				// Converts the typed collection to a local Java collection reference that is
				// deleted below.
				IntPtr native_tasks = global::Android.Runtime.JavaCollection<global::Com.Facebook.Bolts.Task>.ToLocalJniHandle (tasks);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_tasks);
					// Called on the Companion object; the result is adopted by GetObject.
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
					return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					// Deletes the temporary collection reference even on failure.
					JNIEnv.DeleteLocalRef (native_tasks);
					GC.KeepAlive (tasks);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.bolts']/class[@name='Task.Companion']/method[@name='whenAnyResult' and count(parameter)=1 and parameter[1][@type='java.util.Collection&lt;? extends com.facebook.bolts.Task&lt;TResult&gt;&gt;']]"
			[Register ("whenAnyResult", "(Ljava/util/Collection;)Lcom/facebook/bolts/Task;", "")]
			[global::Java.Interop.JavaTypeParameters (new string [] {"TResult"})]
			public unsafe global::Com.Facebook.Bolts.Task WhenAnyResult (global::System.Collections.ICollection tasks)
			{
				// Non-generic form, bound to the Java whenAnyResult method.
				const string __id = "whenAnyResult.(Ljava/util/Collection;)Lcom/facebook/bolts/Task;";
				// Makes the temporary local Java collection reference.
				IntPtr native_tasks = global::Android.Runtime.JavaCollection.ToLocalJniHandle (tasks);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_tasks);
					// Instance call on the Companion object, with the collection as its only
					// argument.
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
					return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					// Releases the temporary collection reference.
					JNIEnv.DeleteLocalRef (native_tasks);
					GC.KeepAlive (tasks);
				}
			}

			/// <summary>
			/// Companion's own member table, bound to the nested Java class name with a '$'
			/// separator; Task's table would not find these instance methods.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/facebook/bolts/Task$Companion", typeof (global::Com.Facebook.Bolts.Task.Companion));
		}

		// Managed wrapper for any Java object that implements the handler interface. GetObject
		// uses it when a Java handler reaches managed code without a managed peer, and it forwards
		// UnobservedException calls back to Java.
		[global::Android.Runtime.Register ("com/facebook/bolts/Task$UnobservedExceptionHandler", DoNotGenerateAcw=true)]
		internal class IUnobservedExceptionHandlerInvoker : global::Java.Lang.Object, global::Com.Facebook.Bolts.Task.IUnobservedExceptionHandler {
			/// <summary>
			/// Global reference to this particular object's Java class, made in the constructor and
			/// released in Dispose; it is per instance because the wrapped object's actual class
			/// may be any class implementing the interface.
			/// </summary>
			IntPtr class_ref;

			/// <summary>
			/// The interface's class from _members, used only by Validate to check handles before
			/// wrapping.
			/// </summary>
			static IntPtr java_class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Exposes the interface's member table to the base peer.
			/// </summary>
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Unlike Task, the threshold class is the wrapped object's own class taken from
			/// class_ref, not the interface class.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			/// <summary>
			/// The managed side of the binding is this invoker type, as registered in _members.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Hides the base GetObject so callers get the interface type back; it delegates to the
			/// generic GetObject with the same handle and ownership flag.
			/// </summary>
			public static new global::Com.Facebook.Bolts.Task.IUnobservedExceptionHandler GetObject (IntPtr handle, JniHandleOwnership transfer)
			{
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task.IUnobservedExceptionHandler> (handle, transfer);
			}

			/// <summary>
			/// Runs before the base constructor, through the constructor's base call, so a handle
			/// of the wrong class is rejected before any peer is built.
			/// </summary>
			static IntPtr Validate (IntPtr handle)
			{
				// The check is against the interface's class, so any Java object implementing the
				// interface passes, whatever its own class is.
				if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
					throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
							JNIEnv.GetClassNameFromInstance (handle), "com.facebook.bolts.Task.UnobservedExceptionHandler"));
				// Returns the handle unchanged so that it can be used directly as the base
				// constructor argument.
				return handle;
			}

			/// <summary>
			/// Deletes this instance's class global reference before the base disposes the object
			/// reference; zeroing it afterwards makes a second Dispose skip the delete.
			/// </summary>
			protected override void Dispose (bool disposing)
			{
				// The check avoids deleting a reference that was never made or was already
				// deleted.
				if (this.class_ref != IntPtr.Zero)
					JNIEnv.DeleteGlobalRef (this.class_ref);
				// Cleared so that a later Dispose, or a stale read, sees zero rather than a
				// deleted reference.
				this.class_ref = IntPtr.Zero;
				// The base releases the wrapped object reference according to the ownership given
				// at construction.
				base.Dispose (disposing);
			}

			/// <summary>
			/// Validate runs first through the base call; after the base has stored the handle, the
			/// object's class is looked up for class_ref.
			/// </summary>
			public IUnobservedExceptionHandlerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
			{
				// GetObjectClass returns a local reference that lasts only as long as the current
				// native frame, so it is promoted on the next line.
				IntPtr local_ref = JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
				// The global reference outlives the current frame and is what UnobservedException
				// and ThresholdClass use later.
				this.class_ref = JNIEnv.NewGlobalRef (local_ref);
				// The local class reference is no longer needed once the global one exists.
				JNIEnv.DeleteLocalRef (local_ref);
			}

			/// <summary>
			/// Cached delegate for the native callback, created once and then reused for the life
			/// of the process.
			/// </summary>
			static Delegate cb_unobservedException_Lcom_facebook_bolts_Task_Lcom_facebook_bolts_UnobservedTaskException_;
#pragma warning disable 0169
			/// <summary>
			/// Returns the marshalling delegate for the callback. It is found by name through the
			/// connector string on the interface's Register attribute, which is why the
			/// unused-member warning is disabled around it.
			/// </summary>
			static Delegate GetUnobservedException_Lcom_facebook_bolts_Task_Lcom_facebook_bolts_UnobservedTaskException_Handler ()
			{
				// The delegate is built only on the first call; JNINativeWrapper wraps the static
				// callback so it can be registered as a native method.
				if (cb_unobservedException_Lcom_facebook_bolts_Task_Lcom_facebook_bolts_UnobservedTaskException_ == null)
					cb_unobservedException_Lcom_facebook_bolts_Task_Lcom_facebook_bolts_UnobservedTaskException_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_V) n_UnobservedException_Lcom_facebook_bolts_Task_Lcom_facebook_bolts_UnobservedTaskException_);
				// Every later call returns the same cached delegate.
				return cb_unobservedException_Lcom_facebook_bolts_Task_Lcom_facebook_bolts_UnobservedTaskException_;
			}

			/// <summary>
			/// Entry point when Java calls unobservedException on an object backed by a managed
			/// implementation. It maps the native this pointer and both arguments to managed peers,
			/// then calls the interface method.
			/// </summary>
			static void n_UnobservedException_Lcom_facebook_bolts_Task_Lcom_facebook_bolts_UnobservedTaskException_ (IntPtr jnienv, IntPtr native__this, IntPtr native_t, IntPtr native_e)
			{
				// DoNotTransfer is used because these references belong to the Java caller's
				// frame; the peers must not delete them.
				global::Com.Facebook.Bolts.Task.IUnobservedExceptionHandler __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task.IUnobservedExceptionHandler> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Com.Facebook.Bolts.Task t = global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.Task> (native_t, JniHandleOwnership.DoNotTransfer);
				// The exception argument is wrapped the same way; a Java null gives a managed
				// null.
				global::Com.Facebook.Bolts.UnobservedTaskException e = global::Java.Lang.Object.GetObject<global::Com.Facebook.Bolts.UnobservedTaskException> (native_e, JniHandleOwnership.DoNotTransfer);
				// Dispatches to the managed implementation; an exception it throws goes back
				// toward the Java caller through the wrapper created by JNINativeWrapper.
				__this.UnobservedException (t, e);
			}
#pragma warning restore 0169

			/// <summary>
			/// Per-instance cache of the Java method ID, looked up on the first call and then
			/// reused.
			/// </summary>
			IntPtr id_unobservedException_Lcom_facebook_bolts_Task_Lcom_facebook_bolts_UnobservedTaskException_;
			/// <summary>
			/// Calls the Java object's own unobservedException through CallVoidMethod, which
			/// dispatches virtually, so the implementing Java class's override runs.
			/// </summary>
			public unsafe void UnobservedException (global::Com.Facebook.Bolts.Task t, global::Com.Facebook.Bolts.UnobservedTaskException e)
			{
				// The ID is looked up on the object's own class from class_ref, using the exact
				// name and JNI signature of the interface method.
				if (id_unobservedException_Lcom_facebook_bolts_Task_Lcom_facebook_bolts_UnobservedTaskException_ == IntPtr.Zero)
					id_unobservedException_Lcom_facebook_bolts_Task_Lcom_facebook_bolts_UnobservedTaskException_ = JNIEnv.GetMethodID (class_ref, "unobservedException", "(Lcom/facebook/bolts/Task;Lcom/facebook/bolts/UnobservedTaskException;)V");
				// Two JValue slots on the stack, for the task and then the exception, matching the
				// signature order.
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (t);
				__args [1] = new JValue (e);
				// The call uses the wrapped object's handle together with the cached method ID;
				// the method returns void, so nothing is wrapped.
				JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_unobservedException_Lcom_facebook_bolts_Task_Lcom_facebook_bolts_UnobservedTaskException_, __args);
			}

			/// <summary>
			/// Member table for the handler interface, tied to the invoker type so the interface's
			/// class and managed peer type resolve to this wrapper.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/facebook/bolts/Task$UnobservedExceptionHandler", typeof (global::Com.Facebook.Bolts.Task.IUnobservedExceptionHandlerInvoker));
		}

		// Binds the interface to the nested Java interface name. The third argument names the
		// invoker type, which GetObject uses to wrap Java objects that implement the interface but
		// have no managed peer.
		[global::Android.Runtime.Register ("com/facebook/bolts/Task$UnobservedExceptionHandler", "", "Com.Facebook.Bolts.Task/IUnobservedExceptionHandlerInvoker")]
		public interface IUnobservedExceptionHandler : IJavaObject, IJavaPeerable {

			/// <summary>
			/// The connector string names the handler-getter method and its declaring type, which
			/// lets managed implementations of this interface receive calls from Java through the
			/// invoker's static callback.
			/// </summary>
			[Register ("unobservedException", "(Lcom/facebook/bolts/Task;Lcom/facebook/bolts/UnobservedTaskException;)V", "GetUnobservedException_Lcom_facebook_bolts_Task_Lcom_facebook_bolts_UnobservedTaskException_Handler:Com.Facebook.Bolts.Task/IUnobservedExceptionHandlerInvoker, Bindings.Facebook.Core.Android")]
			void UnobservedException (global::Com.Facebook.Bolts.Task t, global::Com.Facebook.Bolts.UnobservedTaskException e);

		}
	}
}
