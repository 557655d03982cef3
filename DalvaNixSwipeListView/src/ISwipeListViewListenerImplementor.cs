/*
 * Implements the listener as a Java-visible object that turns each Java callback into a call on a
 * C# delegate field. Callers assign the public handler fields. When Java invokes a method, the
 * matching field is read once and, if it is set, called with the stored sender and a new
 * event-args object built from the Java arguments. The one value-returning callback falls back to
 * 0 when it has no handler, and __IsEmpty reports whether no handler is set at all.
 */
using System;
using Object = Java.Lang.Object;

namespace DalvaNix.SwipeListView
{
	/// <summary>
	/// Registers this type under a Java class name so that Java code can hold instances of it and
	/// call them.
	/// </summary>
	[global::Android.Runtime.Register("mono/hvn/com/swipelistview/SwipeListViewListenerImplementor")]
	internal sealed class ISwipeListViewListenerImplementor : Object, ISwipeListViewListener
	{
		/// <summary>
		/// Passed as the sender argument of every EventHandler call; it is set once, in the
		/// constructor.
		/// </summary>
		object sender;

		/// <summary>
		/// These are plain fields, not events: = replaces any earlier handler, while += combines
		/// delegates into one multicast value.
		/// </summary>
		public SwipeListViewOnChangeSwipeModeHandler OnChangeSwipeModeHandler;
		public EventHandler<ChoiceChangedEventArgs> OnChoiceChangedHandler;
		public EventHandler OnChoiceEndedHandler;
		public EventHandler OnChoiceStartedHandler;
		public EventHandler<ClickBackViewEventArgs> OnClickBackViewHandler;
		public EventHandler<ClickFrontViewEventArgs> OnClickFrontViewHandler;
		public EventHandler<ClosedEventArgs> OnClosedHandler;
		public EventHandler<DismissEventArgs> OnDismissHandler;
		public EventHandler OnFirstListItemHandler;
		public EventHandler OnLastListItemHandler;
		public EventHandler OnListChangedHandler;
		public EventHandler<MoveEventArgs> OnMoveHandler;
		public EventHandler<OpenedEventArgs> OnOpenedHandler;
		public EventHandler<StartCloseEventArgs> OnStartCloseHandler;
		public EventHandler<StartOpenEventArgs> OnStartOpenHandler;

		/// <summary>
		/// The base call starts a Java instance through its no-argument ()V constructor and takes
		/// over the returned local JNI reference. FinishCreateInstance then runs that constructor
		/// on Handle, which exists only after the base call has finished.
		/// </summary>
		public ISwipeListViewListenerImplementor (object sender)
			: base (
				global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/hvn/com/swipelistview/SwipeListViewListenerImplementor", "()V"), 
				global::Android.Runtime.JniHandleOwnership.TransferLocalRef)
		{
			global::Android.Runtime.JNIEnv.FinishCreateInstance (Handle, "()V");
			this.sender = sender;	
		}

		public int OnChangeSwipeMode (int position)
		{
			// Reading the field into a local first means that a handler cleared by another thread
			// between the null check and the call cannot cause a NullReferenceException.
			var __h = OnChangeSwipeModeHandler;
			// With no handler, Java receives 0.
			return __h != null ? __h (position) : 0;
		}

		public void OnChoiceChanged (int position, bool selected)
		{
			var __h = OnChoiceChangedHandler;
			// Each callback builds a new args object, so handlers never share one instance across
			// calls.
			if (__h != null)
				__h (sender, new ChoiceChangedEventArgs (position, selected));
		}

		public void OnChoiceEnded ()
		{
			var __h = OnChoiceEndedHandler;
			if (__h != null)
				__h (sender, new EventArgs ());
		}

		public void OnChoiceStarted ()
		{
			var __h = OnChoiceStartedHandler;
			if (__h != null)
				__h (sender, new EventArgs ());
		}

		public void OnClickBackView (int position)
		{
			var __h = OnClickBackViewHandler;
			if (__h != null)
				__h (sender, new ClickBackViewEventArgs (position));
		}

		public void OnClickFrontView (int position)
		{
			var __h = OnClickFrontViewHandler;
			if (__h != null)
				__h (sender, new ClickFrontViewEventArgs (position));
		}

		public void OnClosed (int position, bool selected)
		{
			var __h = OnClosedHandler;
			if (__h != null)
				__h (sender, new ClosedEventArgs (position, selected));
		}

		public void OnDismiss (int[] reverseSortedPositions)
		{
			// The array reference is stored in DismissEventArgs as received.
			var __h = OnDismissHandler;
			if (__h != null)
				__h (sender, new DismissEventArgs (reverseSortedPositions));
		}

		public void OnFirstListItem ()
		{
			var __h = OnFirstListItemHandler;
			if (__h != null)
				__h (sender, new EventArgs ());
		}

		public void OnLastListItem ()
		{
			var __h = OnLastListItemHandler;
			if (__h != null)
				__h (sender, new EventArgs ());
		}

		public void OnListChanged ()
		{
			var __h = OnListChangedHandler;
			if (__h != null)
				__h (sender, new EventArgs ());
		}

		public void OnMove (int position, float x)
		{
			var __h = OnMoveHandler;
			if (__h != null)
				__h (sender, new MoveEventArgs (position, x));
		}

		public void OnOpened (int position, bool toRight)
		{
			var __h = OnOpenedHandler;
			if (__h != null)
				__h (sender, new OpenedEventArgs (position, toRight));
		}

		public void OnStartClose(int position, bool right)
		{
			var __h = OnStartCloseHandler;
			if (__h != null)
				__h (sender, new StartCloseEventArgs (position, right));
		}

		public void OnStartOpen(int position, int action, bool right)
		{
			var __h = OnStartOpenHandler;
			if (__h != null)
				__h (sender, new StartOpenEventArgs (position, action, right));
		}

		/// <summary>
		/// Returns true only when none of the fifteen handler fields is set, so that a listener
		/// with nothing to forward can be recognised. The value must not be null, because its
		/// fields are read directly.
		/// </summary>
		internal static bool __IsEmpty (ISwipeListViewListenerImplementor value)
		{
			return value.OnChangeSwipeModeHandler == null
				&& value.OnChoiceChangedHandler == null
				&& value.OnChoiceEndedHandler == null
				&& value.OnChoiceStartedHandler == null
				&& value.OnClickBackViewHandler == null
				&& value.OnClickFrontViewHandler == null
				&& value.OnClosedHandler == null
				&& value.OnDismissHandler == null
				&& value.OnFirstListItemHandler == null
				&& value.OnLastListItemHandler == null
				&& value.OnListChangedHandler == null
				&& value.OnMoveHandler == null
				&& value.OnOpenedHandler == null
				&& value.OnStartCloseHandler == null
				&& value.OnStartOpenHandler == null;
		}
	}
}
