/*
 * Declares the .NET face of a Java listener for swipe list rows, so that Java calls on its methods
 * reach C# code. Each Register attribute ties a member to a Java method name and a JNI signature,
 * and names the getter on the invoker type that builds the native-to-managed callback. The
 * delegate below covers the one callback that returns a value to Java; every other method returns
 * void.
 */
using System;

namespace DalvaNix.SwipeListView
{
	/// <summary>
	/// Matches OnChangeSwipeMode: it takes a row position and its int result goes back to the Java
	/// caller.
	/// </summary>
	public delegate int SwipeListViewOnChangeSwipeModeHandler (int position);

	/// <summary>
	/// The first string is the Java type this interface maps to, and the third names the managed
	/// type that wraps Java objects implementing it; both are looked up by name at runtime, so they
	/// must match the Java side.
	/// </summary>
	[global::Android.Runtime.Register ("hvn/com/swipelistview/SwipeListViewListener", "", "DalvaNix.SwipeListView.ISwipeListViewListenerInvoker")]
	public interface ISwipeListViewListener : global::Android.Runtime.IJavaObject, IDisposable
	{
		[global::Android.Runtime.Register ("onChangeSwipeMode", "(I)I", "GetOnChangeSwipeMode_IHandler:DalvaNix.SwipeListView.ISwipeListViewListenerInvoker, DalvaNix.SwipeListView")]
		int OnChangeSwipeMode (int position);

		/// <summary>
		/// Z in a JNI signature is a Java boolean, marshalled as a C# bool.
		/// </summary>
		[global::Android.Runtime.Register ("onChoiceChanged", "(IZ)V", "GetOnChoiceChanged_IZHandler:DalvaNix.SwipeListView.ISwipeListViewListenerInvoker, DalvaNix.SwipeListView")]
		void OnChoiceChanged (int position, bool selected);

		/// <summary>
		/// ()V takes no arguments and returns nothing, as do the other parameterless callbacks.
		/// </summary>
		[global::Android.Runtime.Register ("onChoiceEnded", "()V", "GetOnChoiceEndedHandler:DalvaNix.SwipeListView.ISwipeListViewListenerInvoker, DalvaNix.SwipeListView")]
		void OnChoiceEnded ();

		[global::Android.Runtime.Register ("onChoiceStarted", "()V", "GetOnChoiceStartedHandler:DalvaNix.SwipeListView.ISwipeListViewListenerInvoker, DalvaNix.SwipeListView")]
		void OnChoiceStarted ();

		[global::Android.Runtime.Register ("onClickBackView", "(I)V", "GetOnClickBackView_IHandler:DalvaNix.SwipeListView.ISwipeListViewListenerInvoker, DalvaNix.SwipeListView")]
		void OnClickBackView (int position);

		[global::Android.Runtime.Register ("onClickFrontView", "(I)V", "GetOnClickFrontView_IHandler:DalvaNix.SwipeListView.ISwipeListViewListenerInvoker, DalvaNix.SwipeListView")]
		void OnClickFrontView (int position);

		[global::Android.Runtime.Register ("onClosed", "(IZ)V", "GetOnClosed_IZHandler:DalvaNix.SwipeListView.ISwipeListViewListenerInvoker, DalvaNix.SwipeListView")]
		void OnClosed (int position, bool selected);

		/// <summary>
		/// ([I)V receives a Java int array, which arrives as an int[].
		/// </summary>
		[global::Android.Runtime.Register ("onDismiss", "([I)V", "GetOnDismiss_arrayIHandler:DalvaNix.SwipeListView.ISwipeListViewListenerInvoker, DalvaNix.SwipeListView")]
		void OnDismiss (int[] reverseSortedPositions);

		[global::Android.Runtime.Register ("onFirstListItem", "()V", "GetOnFirstListItemHandler:DalvaNix.SwipeListView.ISwipeListViewListenerInvoker, DalvaNix.SwipeListView")]
		void OnFirstListItem ();

		[global::Android.Runtime.Register ("onLastListItem", "()V", "GetOnLastListItemHandler:DalvaNix.SwipeListView.ISwipeListViewListenerInvoker, DalvaNix.SwipeListView")]
		void OnLastListItem ();

		[global::Android.Runtime.Register ("onListChanged", "()V", "GetOnListChangedHandler:DalvaNix.SwipeListView.ISwipeListViewListenerInvoker, DalvaNix.SwipeListView")]
		void OnListChanged ();

		/// <summary>
		/// (IF)V passes the position followed by a float x value.
		/// </summary>
		[global::Android.Runtime.Register ("onMove", "(IF)V", "GetOnMove_IFHandler:DalvaNix.SwipeListView.ISwipeListViewListenerInvoker, DalvaNix.SwipeListView")]
		void OnMove (int position, float x);

		[global::Android.Runtime.Register ("onOpened", "(IZ)V", "GetOnOpened_IZHandler:DalvaNix.SwipeListView.ISwipeListViewListenerInvoker, DalvaNix.SwipeListView")]
		void OnOpened (int position, bool toRight);

		[global::Android.Runtime.Register ("onStartClose", "(IZ)V", "GetOnStartClose_IZHandler:DalvaNix.SwipeListView.ISwipeListViewListenerInvoker, DalvaNix.SwipeListView")]
		void OnStartClose(int position, bool right);

		/// <summary>
		/// (IIZ)V passes two ints and then a boolean, in the order position, action, right.
		/// </summary>
		[global::Android.Runtime.Register ("onStartOpen", "(IIZ)V", "GetOnStartOpen_IIZHandler:DalvaNix.SwipeListView.ISwipeListViewListenerInvoker, DalvaNix.SwipeListView")]
		void OnStartOpen(int position, int action, bool right);
	}
}
