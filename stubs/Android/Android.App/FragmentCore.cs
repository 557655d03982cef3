// Stands in for the fragment machinery shared by Android.App and Android.Support.V4.App fragments:
// a fragment's lifecycle driven by its manager, and transactions that really add, replace, show, hide
// and remove in the container ViewGroup found by id in the activity's views.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public abstract class FragmentCore : Java.Lang.Object
    {
        internal const int InitializingState = 0, CreatedState = 1, ActivityCreatedState = 2, StartedState = 3, ResumedState = 4;

        internal int state;
        internal FragmentManagerCore manager;
        internal int containerId;
        bool created;
        bool menuVisible = true;

        protected FragmentCore() { }

        protected FragmentCore(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        internal Activity HostActivity => manager?.Activity;

        public View View { get; private set; }
        public string Tag { get; internal set; }
        public int Id => containerId;
        public Bundle Arguments { get; set; }
        public bool RetainInstance { get; set; }
        public bool IsAdded => manager != null && manager.Added.Contains(this);
        public bool IsHidden { get; internal set; }
        public bool IsVisible => IsAdded && !IsHidden && View != null && View.Visibility == ViewStates.Visible;
        public bool IsResumed => state == ResumedState;
        public bool IsDetached => Detached;
        internal bool Detached;
        public bool IsRemoving { get; internal set; }
        public bool HasOptionsMenu { get; private set; }
        public bool UserVisibleHint { get; set; } = true;
        public bool IsMenuVisible => menuVisible;
        public Context Context => HostActivity;
        public Android.Content.Res.Resources Resources => (HostActivity ?? throw new InvalidOperationException("Fragment " + this + " not attached to Activity")).Resources;

        public string GetString(int resId) => Resources.GetString(resId);

        /// <summary>
        /// Only records the flag, unlike Android, which also invalidates the activity's options
        /// menu when the fragment is added and not hidden, so a menu already built here is not
        /// rebuilt.
        /// </summary>
        public void SetHasOptionsMenu(bool hasMenu) => HasOptionsMenu = hasMenu;

        public virtual void SetMenuVisibility(bool menuVisible) => this.menuVisible = menuVisible;

        public virtual void SetUserVisibleHint(bool isVisibleToUser) => UserVisibleHint = isVisibleToUser;

        public void StartActivity(Intent intent) => HostActivity.StartActivity(intent);

        public void StartActivity(Type type) => HostActivity.StartActivity(type);

        public void StartActivityForResult(Intent intent, int requestCode) =>
            ActivityStack.Start(HostActivity, intent, requestCode, (c, r, d) => OnActivityResult(c, r, d));

        public virtual void OnAttach(Activity activity) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnHiddenChanged(bool hidden) { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        // Hooks for DialogFragment.
        internal virtual void AfterActivityCreated() { }
        internal virtual void AfterStart() { }
        internal virtual void BeforeStop() { }
        internal virtual void BeforeDestroyView() { }
        internal virtual bool AttachesView => true;

        internal void MoveTo(int target)
        {
            while (state < target)
            {
                switch (state)
                {
                    case InitializingState:
                        OnAttach(HostActivity);
                        // OnCreate and the later view and activity-created callbacks always get a
                        // null savedInstanceState in this stub, unlike Android, which hands back
                        // the saved Bundle when a fragment is recreated.
                        if (!created)
                            OnCreate(null);
                        created = true;
                        break;
                    case CreatedState:
                        var container = containerId != 0 && AttachesView ? HostActivity.FindViewById(containerId) as ViewGroup : null;
                        // This stub throws InvalidOperationException for a missing container,
                        // whereas Android throws IllegalArgumentException with a similar "No view
                        // found for id" message.
                        if (containerId != 0 && AttachesView && container == null)
                            throw new InvalidOperationException("No view found for id 0x" + containerId.ToString("x") + " ("
                                + AndroidHost.ResourceName(containerId) + ") for fragment " + GetType().Name);
                        View = OnCreateView(LayoutInflater.From(HostActivity), container, null);
                        if (View != null)
                        {
                            if (container != null)
                                container.AddView(View);
                            if (IsHidden)
                                View.Visibility = ViewStates.Gone;
                            OnViewCreated(View, null);
                        }
                        OnActivityCreated(null);
                        AfterActivityCreated();
                        break;
                    case ActivityCreatedState:
                        OnStart();
                        AfterStart();
                        break;
                    case StartedState:
                        OnResume();
                        break;
                }
                state++;
            }
            while (state > target)
            {
                switch (state)
                {
                    case ResumedState:
                        OnPause();
                        break;
                    case StartedState:
                        BeforeStop();
                        OnStop();
                        break;
                    case ActivityCreatedState:
                        BeforeDestroyView();
                        OnDestroyView();
                        (View?.Parent as ViewGroup)?.RemoveView(View);
                        View = null;
                        break;
                    case CreatedState:
                        if (!RetainInstance || IsRemoving)
                        {
                            OnDestroy();
                            created = false;
                        }
                        OnDetach();
                        break;
                }
                state--;
            }
        }

        internal void SetHidden(bool hidden)
        {
            if (IsHidden == hidden)
                return;
            IsHidden = hidden;
            if (View != null)
                View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            OnHiddenChanged(hidden);
        }
    }

    public abstract class FragmentManagerCore : Java.Lang.Object
    {
        internal readonly Activity Activity;
        internal readonly List<FragmentCore> Added = new List<FragmentCore>();
        readonly List<List<Action>> pending = new List<List<Action>>();
        internal int State;

        // A manager first asked for after the activity has started begins at the activity's state.
        internal FragmentManagerCore(Activity activity)
        {
            Activity = activity;
            State = activity.state == Activity.State.Resumed ? FragmentCore.ResumedState : activity.state == Activity.State.Started ? FragmentCore.StartedState
                : activity.Stopped ? FragmentCore.ActivityCreatedState : FragmentCore.InitializingState;
        }

        internal FragmentCore FindByTag(string tag) => Added.LastOrDefault(f => f.Tag == tag);

        internal FragmentCore FindById(int id) => Added.LastOrDefault(f => f.containerId == id);

        internal void Enqueue(List<Action> ops)
        {
            lock (pending)
                pending.Add(ops);
            AndroidHost.Post(() => ExecutePending());
        }

        internal bool ExecutePending()
        {
            bool any = false;
            while (true)
            {
                List<Action> ops;
                lock (pending)
                {
                    if (pending.Count == 0 || Activity.IsDestroyed)
                        return any;
                    ops = pending[0];
                    pending.RemoveAt(0);
                }
                any = true;
                foreach (var op in ops)
                    AndroidHost.RunSafely(op);
            }
        }

        internal void Dispatch(int state)
        {
            if (state >= FragmentCore.ActivityCreatedState)
                ExecutePending();
            State = state;
            foreach (var f in Added.ToList())
                AndroidHost.RunSafely(() => f.MoveTo(f.Detached ? Math.Min(state, FragmentCore.CreatedState) : state));
        }

        internal void Add(FragmentCore f, int containerId, string tag)
        {
            if (Added.Contains(f))
                throw new InvalidOperationException("Fragment already added: " + f);
            f.manager = this;
            f.containerId = containerId;
            f.IsRemoving = false;
            if (tag != null)
                f.Tag = tag;
            Added.Add(f);
            f.MoveTo(State);
        }

        internal void Remove(FragmentCore f)
        {
            if (!Added.Remove(f))
                return;
            f.IsRemoving = true;
            f.MoveTo(FragmentCore.InitializingState);
        }

        internal void Detach(FragmentCore f)
        {
            f.Detached = true;
            f.MoveTo(Math.Min(State, FragmentCore.CreatedState));
        }

        internal void Attach(FragmentCore f)
        {
            f.Detached = false;
            f.MoveTo(State);
        }

        internal void Replace(int containerId, FragmentCore f, string tag)
        {
            foreach (var old in Added.Where(x => x.containerId == containerId && x != f).ToList())
                Remove(old);
            if (!Added.Contains(f))
                Add(f, containerId, tag);
        }
    }

    // The operations of one transaction, run in order when it executes.
    public abstract class FragmentTransactionCore : Java.Lang.Object
    {
        internal readonly FragmentManagerCore Manager;
        internal readonly List<Action> Ops = new List<Action>();
        bool committed;

        internal FragmentTransactionCore(FragmentManagerCore manager) { Manager = manager; }

        public bool IsEmpty => Ops.Count == 0;

        internal void Op(Action a) => Ops.Add(a);

        /// <summary>
        /// Always returns 0 and never checks whether the activity's state was saved, unlike
        /// Android, which throws IllegalStateException after onSaveInstanceState and returns a
        /// negative number when the transaction is not on the back stack, so Commit and
        /// CommitAllowingStateLoss behave the same here.
        /// </summary>
        public int Commit()
        {
            if (committed)
                throw new InvalidOperationException("commit already called");
            committed = true;
            Manager.Enqueue(Ops);
            return 0;
        }

        public int CommitAllowingStateLoss() => Commit();

        // Runs the operations now (as commitNow does), for the pager adapters.
        internal void RunNow()
        {
            committed = true;
            foreach (var op in Ops)
                AndroidHost.RunSafely(op);
        }
    }
}
