/*
 * Lets managed code treat a Java object that implements the swipe list listener interface as an
 * ISwipeListViewListener, and lets Java call back into managed listeners. Outbound, each interface
 * method looks up its JNI method ID on first use against the object's runtime class and caches it
 * in a per-instance field. It then packs the arguments into a stack-allocated JValue array and
 * invokes the Java method on this object's handle. Inbound, each static n_ method resolves the
 * managed listener from the native handle and forwards the call, and its Get...Handler wraps it
 * once in a cached delegate. The constructor acquires the global class reference that every lookup
 * uses, and Dispose releases it.
 */
using System;
using Android.Runtime;

namespace DalvaNix.SwipeListView
{
    /// <summary>
    /// Binds this type to the Java interface name; DoNotGenerateAcw tells the build not to generate
    /// an Android callable wrapper for it.
    /// </summary>
    [global::Android.Runtime.Register ("hvn/com/swipelistview/SwipeListViewListener", DoNotGenerateAcw=true)]
    internal class ISwipeListViewListenerInvoker : Java.Lang.Object, ISwipeListViewListener {

#pragma warning disable 1591

		/// <summary>
		/// Hides the base GetObject so callers get the handle back typed as ISwipeListViewListener;
		/// transfer decides how the returned wrapper treats ownership of the JNI reference.
		/// </summary>
		public static new ISwipeListViewListener GetObject (global::System.IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<ISwipeListViewListener> (handle, transfer);
		}

		/// <summary>
		/// Class reference for the Java interface, looked up once in the static initializer and
		/// used only by Validate to type-check incoming handles.
		/// </summary>
		static IntPtr java_class_ref = global::Android.Runtime.JNIEnv.FindClass ("hvn/com/swipelistview/SwipeListViewListener");

		/// <summary>
		/// Runs as the argument to the base constructor, so a handle of the wrong Java type is
		/// rejected with an InvalidCastException naming both classes before any wrapper is built
		/// around it.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!global::Android.Runtime.JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						global::Android.Runtime.JNIEnv.GetClassNameFromInstance (handle), "hvn.com.swipelistview.SwipeListViewListener"));
			return handle;
		}

		/// <summary>
		/// Global reference to the wrapped object's actual Java class; every GetMethodID lookup
		/// below resolves against it, so it must stay valid until Dispose.
		/// </summary>
		IntPtr class_ref;

		/// <summary>
		/// Releases the global class reference once; zeroing it after the delete makes a second
		/// Dispose skip the delete instead of freeing the same reference twice.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (class_ref != IntPtr.Zero)
				global::Android.Runtime.JNIEnv.DeleteGlobalRef (class_ref);
			class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public ISwipeListViewListenerInvoker (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass yields a local reference that is valid only for the current JNI
			// frame. Promoting it to a global reference lets class_ref outlive this call, and the
			// local one is deleted right away so it does not occupy the local reference table.
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		/// <summary>
		/// Hands the Java.Lang.Object base the runtime class captured in the constructor and this
		/// invoker's type as its threshold values.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (ISwipeListViewListenerInvoker); }
		}

		/// <summary>
		/// Cached delegate for the Java-to-managed onChangeSwipeMode callback; it is static, so one
		/// delegate serves all instances.
		/// </summary>
		static Delegate cb_onChangeSwipeMode_I;
#pragma warning disable 0169
		/// <summary>
		/// Creates the delegate on the first request and returns the same instance afterwards; its
		/// parameters are the JNI environment, the Java object handle and the callback's int
		/// argument, with an int result.
		/// </summary>
		static Delegate GetOnChangeSwipeMode_IHandler ()
		{
			if (cb_onChangeSwipeMode_I == null)
				cb_onChangeSwipeMode_I = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int, int>) n_OnChangeSwipeMode_I);
			return cb_onChangeSwipeMode_I;
		}

		/// <summary>
		/// Looks up the managed listener behind native__this without taking ownership of the Java
		/// caller's reference, calls its OnChangeSwipeMode and hands the int result back to Java.
		/// </summary>
		static int n_OnChangeSwipeMode_I (IntPtr jnienv, IntPtr native__this, int position)
		{
			ISwipeListViewListener __this = global::Java.Lang.Object.GetObject<ISwipeListViewListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.OnChangeSwipeMode (position);
		}
#pragma warning restore 0169

		/// <summary>
		/// JNI method ID cache, where zero means not yet looked up; as an instance field, each
		/// wrapper performs its own lookup on its first call.
		/// </summary>
		IntPtr id_onChangeSwipeMode_I;
		public unsafe int OnChangeSwipeMode (int position)
		{
			if (id_onChangeSwipeMode_I == IntPtr.Zero)
				id_onChangeSwipeMode_I = JNIEnv.GetMethodID (class_ref, "onChangeSwipeMode", "(I)I");
			// Arguments go in a stack-allocated JValue array, one slot per Java parameter in
			// declaration order, so no heap allocation is made per call.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (position);
			// Invokes the Java method on this wrapper's own handle and returns whatever int the
			// Java implementation produces.
			return JNIEnv.CallIntMethod  (((global::Java.Lang.Object) this).Handle, id_onChangeSwipeMode_I, __args);
		}

		static Delegate cb_onChoiceChanged_IZ;
#pragma warning disable 0169
		static Delegate GetOnChoiceChanged_IZHandler ()
		{
			if (cb_onChoiceChanged_IZ == null)
				cb_onChoiceChanged_IZ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int, bool>) n_OnChoiceChanged_IZ);
			return cb_onChoiceChanged_IZ;
		}

		/// <summary>
		/// Same forwarding pattern as n_OnChangeSwipeMode, passing the position and selection flag
		/// through unchanged to the managed OnChoiceChanged.
		/// </summary>
		static void n_OnChoiceChanged_IZ (IntPtr jnienv, IntPtr native__this, int position, bool selected)
		{
			ISwipeListViewListener __this = global::Java.Lang.Object.GetObject<ISwipeListViewListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnChoiceChanged (position, selected);
		}
#pragma warning restore 0169

		IntPtr id_onChoiceChanged_IZ;
		public unsafe void OnChoiceChanged (int position, bool selected)
		{
			if (id_onChoiceChanged_IZ == IntPtr.Zero)
				id_onChoiceChanged_IZ = JNIEnv.GetMethodID (class_ref, "onChoiceChanged", "(IZ)V");
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (position);
			// Slot order must follow the Java parameter order: position first, selected second.
			__args [1] = new JValue (selected);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onChoiceChanged_IZ, __args);
		}

		static Delegate cb_onChoiceEnded;
#pragma warning disable 0169
		static Delegate GetOnChoiceEndedHandler ()
		{
			if (cb_onChoiceEnded == null)
				cb_onChoiceEnded = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_OnChoiceEnded);
			return cb_onChoiceEnded;
		}

		static void n_OnChoiceEnded (IntPtr jnienv, IntPtr native__this)
		{
			ISwipeListViewListener __this = global::Java.Lang.Object.GetObject<ISwipeListViewListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnChoiceEnded ();
		}
#pragma warning restore 0169

		IntPtr id_onChoiceEnded;
		/// <summary>
		/// Parameterless callbacks such as this one skip the JValue array and call CallVoidMethod
		/// with only the handle and the method ID.
		/// </summary>
		public unsafe void OnChoiceEnded ()
		{
			if (id_onChoiceEnded == IntPtr.Zero)
				id_onChoiceEnded = JNIEnv.GetMethodID (class_ref, "onChoiceEnded", "()V");
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onChoiceEnded);
		}

		static Delegate cb_onChoiceStarted;
#pragma warning disable 0169
		static Delegate GetOnChoiceStartedHandler ()
		{
			if (cb_onChoiceStarted == null)
				cb_onChoiceStarted = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_OnChoiceStarted);
			return cb_onChoiceStarted;
		}

		static void n_OnChoiceStarted (IntPtr jnienv, IntPtr native__this)
		{
			ISwipeListViewListener __this = global::Java.Lang.Object.GetObject<ISwipeListViewListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnChoiceStarted ();
		}
#pragma warning restore 0169

		IntPtr id_onChoiceStarted;
		public unsafe void OnChoiceStarted ()
		{
			if (id_onChoiceStarted == IntPtr.Zero)
				id_onChoiceStarted = JNIEnv.GetMethodID (class_ref, "onChoiceStarted", "()V");
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onChoiceStarted);
		}

		static Delegate cb_onClickBackView_I;
#pragma warning disable 0169
		static Delegate GetOnClickBackView_IHandler ()
		{
			if (cb_onClickBackView_I == null)
				cb_onClickBackView_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_OnClickBackView_I);
			return cb_onClickBackView_I;
		}

		static void n_OnClickBackView_I (IntPtr jnienv, IntPtr native__this, int position)
		{
			ISwipeListViewListener __this = global::Java.Lang.Object.GetObject<ISwipeListViewListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnClickBackView (position);
		}
#pragma warning restore 0169

		IntPtr id_onClickBackView_I;
		/// <summary>
		/// The back-view and front-view click callbacks share one shape: a single int position with
		/// signature (I)V.
		/// </summary>
		public unsafe void OnClickBackView (int position)
		{
			if (id_onClickBackView_I == IntPtr.Zero)
				id_onClickBackView_I = JNIEnv.GetMethodID (class_ref, "onClickBackView", "(I)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (position);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onClickBackView_I, __args);
		}

		static Delegate cb_onClickFrontView_I;
#pragma warning disable 0169
		static Delegate GetOnClickFrontView_IHandler ()
		{
			if (cb_onClickFrontView_I == null)
				cb_onClickFrontView_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_OnClickFrontView_I);
			return cb_onClickFrontView_I;
		}

		static void n_OnClickFrontView_I (IntPtr jnienv, IntPtr native__this, int position)
		{
			ISwipeListViewListener __this = global::Java.Lang.Object.GetObject<ISwipeListViewListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnClickFrontView (position);
		}
#pragma warning restore 0169

		IntPtr id_onClickFrontView_I;
		public unsafe void OnClickFrontView (int position)
		{
			if (id_onClickFrontView_I == IntPtr.Zero)
				id_onClickFrontView_I = JNIEnv.GetMethodID (class_ref, "onClickFrontView", "(I)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (position);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onClickFrontView_I, __args);
		}

		static Delegate cb_onClosed_IZ;
#pragma warning disable 0169
		static Delegate GetOnClosed_IZHandler ()
		{
			if (cb_onClosed_IZ == null)
				cb_onClosed_IZ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int, bool>) n_OnClosed_IZ);
			return cb_onClosed_IZ;
		}

		/// <summary>
		/// Passes the position and the boolean straight to the managed listener's OnClosed.
		/// </summary>
		static void n_OnClosed_IZ (IntPtr jnienv, IntPtr native__this, int position, bool selected)
		{
			ISwipeListViewListener __this = global::Java.Lang.Object.GetObject<ISwipeListViewListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnClosed (position, selected);
		}
#pragma warning restore 0169

		IntPtr id_onClosed_IZ;
		public unsafe void OnClosed (int position, bool selected)
		{
			if (id_onClosed_IZ == IntPtr.Zero)
				id_onClosed_IZ = JNIEnv.GetMethodID (class_ref, "onClosed", "(IZ)V");
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (position);
			__args [1] = new JValue (selected);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onClosed_IZ, __args);
		}

		static Delegate cb_onDismiss_arrayI;
#pragma warning disable 0169
		static Delegate GetOnDismiss_arrayIHandler ()
		{
			if (cb_onDismiss_arrayI == null)
				cb_onDismiss_arrayI = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnDismiss_arrayI);
			return cb_onDismiss_arrayI;
		}

		/// <summary>
		/// The Java int array arrives as a handle. GetArray builds a managed int[] from it without
		/// taking ownership, and the listener receives that array. Any values the listener writes
		/// into it are then copied back into the Java array so the Java caller sees them. The
		/// copy-back is skipped when GetArray produced null.
		/// </summary>
		static void n_OnDismiss_arrayI (IntPtr jnienv, IntPtr native__this, IntPtr native_reverseSortedPositions)
		{
			ISwipeListViewListener __this = global::Java.Lang.Object.GetObject<ISwipeListViewListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			int[] reverseSortedPositions = (int[]) JNIEnv.GetArray (native_reverseSortedPositions, JniHandleOwnership.DoNotTransfer, typeof (int));
			__this.OnDismiss (reverseSortedPositions);
			if (reverseSortedPositions != null)
				JNIEnv.CopyArray (reverseSortedPositions, native_reverseSortedPositions);
		}
#pragma warning restore 0169

		IntPtr id_onDismiss_arrayI;
		/// <summary>
		/// A Java int array is created from the managed argument and passed in. After the call its
		/// contents are copied back into reverseSortedPositions, so changes made on the Java side
		/// become visible to the caller. The local reference to the Java array is deleted only
		/// inside the null check, so a null argument skips both the copy-back and the delete.
		/// </summary>
		public unsafe void OnDismiss (int[] reverseSortedPositions)
		{
			// ([I)V denotes one int array parameter and a void result.
			if (id_onDismiss_arrayI == IntPtr.Zero)
				id_onDismiss_arrayI = JNIEnv.GetMethodID (class_ref, "onDismiss", "([I)V");
			IntPtr native_reverseSortedPositions = JNIEnv.NewArray (reverseSortedPositions);
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (native_reverseSortedPositions);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onDismiss_arrayI, __args);
			if (reverseSortedPositions != null) {
				JNIEnv.CopyArray (native_reverseSortedPositions, reverseSortedPositions);
				JNIEnv.DeleteLocalRef (native_reverseSortedPositions);
			}
		}

		static Delegate cb_onFirstListItem;
#pragma warning disable 0169
		static Delegate GetOnFirstListItemHandler ()
		{
			if (cb_onFirstListItem == null)
				cb_onFirstListItem = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_OnFirstListItem);
			return cb_onFirstListItem;
		}

		static void n_OnFirstListItem (IntPtr jnienv, IntPtr native__this)
		{
			ISwipeListViewListener __this = global::Java.Lang.Object.GetObject<ISwipeListViewListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnFirstListItem ();
		}
#pragma warning restore 0169

		IntPtr id_onFirstListItem;
		/// <summary>
		/// OnFirstListItem, OnLastListItem and OnListChanged follow the same no-argument pattern as
		/// OnChoiceEnded.
		/// </summary>
		public unsafe void OnFirstListItem ()
		{
			if (id_onFirstListItem == IntPtr.Zero)
				id_onFirstListItem = JNIEnv.GetMethodID (class_ref, "onFirstListItem", "()V");
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onFirstListItem);
		}

		static Delegate cb_onLastListItem;
#pragma warning disable 0169
		static Delegate GetOnLastListItemHandler ()
		{
			if (cb_onLastListItem == null)
				cb_onLastListItem = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_OnLastListItem);
			return cb_onLastListItem;
		}

		static void n_OnLastListItem (IntPtr jnienv, IntPtr native__this)
		{
			ISwipeListViewListener __this = global::Java.Lang.Object.GetObject<ISwipeListViewListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnLastListItem ();
		}
#pragma warning restore 0169

		IntPtr id_onLastListItem;
		public unsafe void OnLastListItem ()
		{
			if (id_onLastListItem == IntPtr.Zero)
				id_onLastListItem = JNIEnv.GetMethodID (class_ref, "onLastListItem", "()V");
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onLastListItem);
		}

		static Delegate cb_onListChanged;
#pragma warning disable 0169
		static Delegate GetOnListChangedHandler ()
		{
			if (cb_onListChanged == null)
				cb_onListChanged = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_OnListChanged);
			return cb_onListChanged;
		}

		static void n_OnListChanged (IntPtr jnienv, IntPtr native__this)
		{
			ISwipeListViewListener __this = global::Java.Lang.Object.GetObject<ISwipeListViewListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnListChanged ();
		}
#pragma warning restore 0169

		IntPtr id_onListChanged;
		public unsafe void OnListChanged ()
		{
			if (id_onListChanged == IntPtr.Zero)
				id_onListChanged = JNIEnv.GetMethodID (class_ref, "onListChanged", "()V");
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onListChanged);
		}

		static Delegate cb_onMove_IF;
#pragma warning disable 0169
		static Delegate GetOnMove_IFHandler ()
		{
			if (cb_onMove_IF == null)
				cb_onMove_IF = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int, float>) n_OnMove_IF);
			return cb_onMove_IF;
		}

		/// <summary>
		/// x is a float, matching the F in the (IF)V signature used by OnMove below.
		/// </summary>
		static void n_OnMove_IF (IntPtr jnienv, IntPtr native__this, int position, float x)
		{
			ISwipeListViewListener __this = global::Java.Lang.Object.GetObject<ISwipeListViewListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnMove (position, x);
		}
#pragma warning restore 0169

		IntPtr id_onMove_IF;
		public unsafe void OnMove (int position, float x)
		{
			if (id_onMove_IF == IntPtr.Zero)
				id_onMove_IF = JNIEnv.GetMethodID (class_ref, "onMove", "(IF)V");
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (position);
			__args [1] = new JValue (x);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onMove_IF, __args);
		}

		static Delegate cb_onOpened_IZ;
#pragma warning disable 0169
		static Delegate GetOnOpened_IZHandler ()
		{
			if (cb_onOpened_IZ == null)
				cb_onOpened_IZ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int, bool>) n_OnOpened_IZ);
			return cb_onOpened_IZ;
		}

		static void n_OnOpened_IZ (IntPtr jnienv, IntPtr native__this, int position, bool toRight)
		{
			ISwipeListViewListener __this = global::Java.Lang.Object.GetObject<ISwipeListViewListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnOpened (position, toRight);
		}
#pragma warning restore 0169

		IntPtr id_onOpened_IZ;
		/// <summary>
		/// Same two-slot pattern as OnClosed; toRight is the boolean in the (IZ)V signature.
		/// </summary>
		public unsafe void OnOpened (int position, bool toRight)
		{
			if (id_onOpened_IZ == IntPtr.Zero)
				id_onOpened_IZ = JNIEnv.GetMethodID (class_ref, "onOpened", "(IZ)V");
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (position);
			__args [1] = new JValue (toRight);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onOpened_IZ, __args);
		}

		static Delegate cb_onStartClose_IZ;
#pragma warning disable 0169
		static Delegate GetOnStartClose_IZHandler ()
		{
			if (cb_onStartClose_IZ == null)
				cb_onStartClose_IZ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int, bool>) n_OnStartClose_IZ);
			return cb_onStartClose_IZ;
		}

		static void n_OnStartClose_IZ (IntPtr jnienv, IntPtr native__this, int position, bool right)
		{
			ISwipeListViewListener __this = global::Java.Lang.Object.GetObject<ISwipeListViewListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnStartClose (position, right);
		}
#pragma warning restore 0169

		IntPtr id_onStartClose_IZ;
		/// <summary>
		/// Position then right, in that order, to match (IZ)V.
		/// </summary>
		public unsafe void OnStartClose (int position, bool right)
		{
			if (id_onStartClose_IZ == IntPtr.Zero)
				id_onStartClose_IZ = JNIEnv.GetMethodID (class_ref, "onStartClose", "(IZ)V");
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (position);
			__args [1] = new JValue (right);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onStartClose_IZ, __args);
		}

		static Delegate cb_onStartOpen_IIZ;
#pragma warning disable 0169
		static Delegate GetOnStartOpen_IIZHandler ()
		{
			if (cb_onStartOpen_IIZ == null)
				cb_onStartOpen_IIZ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int, int, bool>) n_OnStartOpen_IIZ);
			return cb_onStartOpen_IIZ;
		}

		/// <summary>
		/// The middle int action is passed through untouched; this layer attaches no meaning to it.
		/// </summary>
		static void n_OnStartOpen_IIZ (IntPtr jnienv, IntPtr native__this, int position, int action, bool right)
		{
			ISwipeListViewListener __this = global::Java.Lang.Object.GetObject<ISwipeListViewListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnStartOpen (position, action, right);
		}
#pragma warning restore 0169

		IntPtr id_onStartOpen_IIZ;
		/// <summary>
		/// Three parameters, two ints then a boolean as (IIZ)V declares, so three JValue slots are
		/// filled in that order.
		/// </summary>
		public unsafe void OnStartOpen (int position, int action, bool right)
		{
			if (id_onStartOpen_IIZ == IntPtr.Zero)
				id_onStartOpen_IIZ = JNIEnv.GetMethodID (class_ref, "onStartOpen", "(IIZ)V");
			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (position);
			__args [1] = new JValue (action);
			__args [2] = new JValue (right);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onStartOpen_IIZ, __args);
		}

#pragma warning restore 1591
	}
}
