// Stands in for Android.App.Activity and the system's activity stack: lifecycle, back stack, intents and
// results, content view, action bar, options menu, fragments, dialogs' owner.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    public class Activity : ContextWrapper
    {
        internal enum State { Initialized, Created, Started, Resumed, Destroyed }

        internal State state;
        internal bool Stopped;
        internal Action<int, Result, Intent> ResultTarget;
        internal int RequestCode = -1;
        Result resultCode = Result.Canceled;
        Intent resultData;
        View content;
        ActionBar actionBar;
        Window window;
        IMenu optionsMenu;
        FragmentManager fragmentManager;

        public Activity() { }

        protected Activity(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed => state == State.Destroyed;
        public Application Application => Application.Instance;
        public View ContentView => content;
        public IMenu OptionsMenu => optionsMenu;
        public string Title { get; set; }
        public string LocalClassName => GetType().FullName;

        // Null when the activity's theme has no action bar, as on Android.
        public virtual ActionBar ActionBar => actionBar ?? (Resources.ThemeHidesActionBar(GetType().GetCustomAttribute<ActivityAttribute>()?.Theme)
            ? null : actionBar = new ActionBar(this));
        public Window Window => window ?? (window = new Window(this));
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public MenuInflater MenuInflater => new MenuInflater(this);
        public FragmentManager FragmentManager => fragmentManager ?? (fragmentManager = new FragmentManager(this));

        // Fragment managers hosted by this activity (the app one, and the support one of FragmentActivity).
        internal virtual IEnumerable<FragmentManagerCore> FragmentManagers
        {
            get { if (fragmentManager != null) yield return fragmentManager; }
        }

        public void SetTitle(int titleId) => Title = GetString(titleId);

        public virtual void SetContentView(int layoutResId) => SetContentView(LayoutInflater.Inflate(layoutResId, null));

        public virtual void SetContentView(View view)
        {
            content = view;
            Window.DecorView = view;
        }

        public View FindViewById(int id) => content?.FindViewById(id) ?? actionBar?.CustomView?.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void RunOnUiThread(Action action)
        {
            if (AndroidHost.IsUiThread)
                action();
            else
                AndroidHost.Post(action);
        }

        public void StartActivityForResult(Intent intent, int requestCode) =>
            ActivityStack.Start(this, intent, requestCode, (c, r, d) => OnActivityResult(c, r, d));

        public void StartActivityForResult(Type type, int requestCode) => StartActivityForResult(new Intent(this, type), requestCode);

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            this.resultCode = resultCode;
            resultData = data;
        }

        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            AndroidHost.Post(() => ActivityStack.Finished(this));
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void InvalidateOptionsMenu() => AndroidHost.Post(CreateMenu);

        // ---- overridables ----
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        // ---- the host's side ----
        internal void PerformCreate()
        {
            state = State.Created;
            // This stub always passes null, while Android gives OnCreate the bundle saved by
            // OnSaveInstanceState when it recreates an activity.
            OnCreate(null);
            foreach (var m in FragmentManagers.ToList())
                m.Dispatch(FragmentCore.CreatedState);
        }

        internal void PerformStart()
        {
            if (Stopped)
                OnRestart();
            Stopped = false;
            foreach (var m in FragmentManagers.ToList())
                m.Dispatch(FragmentCore.ActivityCreatedState);
            state = State.Started;
            OnStart();
            foreach (var m in FragmentManagers.ToList())
                m.Dispatch(FragmentCore.StartedState);
        }

        internal void PerformResume()
        {
            state = State.Resumed;
            OnResume();
            foreach (var m in FragmentManagers.ToList())
                m.Dispatch(FragmentCore.ResumedState);
            if (optionsMenu == null)
                CreateMenu();
        }

        internal void PerformPause()
        {
            foreach (var m in FragmentManagers.ToList())
                m.Dispatch(FragmentCore.StartedState);
            state = State.Started;
            OnPause();
        }

        internal void PerformStop()
        {
            foreach (var m in FragmentManagers.ToList())
                m.Dispatch(FragmentCore.ActivityCreatedState);
            state = State.Created;
            Stopped = true;
            OnStop();
        }

        internal void PerformDestroy()
        {
            foreach (var m in FragmentManagers.ToList())
                m.Dispatch(FragmentCore.InitializingState);
            foreach (var d in AndroidHost.Dialogs.Where(d => d.Context == this).ToList())
                d.Dismiss();
            state = State.Destroyed;
            OnDestroy();
            Broadcasts.UnregisterAll(this);
            ServiceRegistry.UnbindAll(this);
        }

        // Moves the activity along its lifecycle to the target (Created = stopped, Started = paused).
        internal void MoveTo(State target)
        {
            if (target == State.Destroyed)
            {
                if (state == State.Initialized)
                    state = State.Destroyed;
                MoveTo(State.Created);
                if (state == State.Created)
                    PerformDestroy();
                return;
            }
            while (state < target && !(IsFinishing && state >= State.Created))
            {
                if (state == State.Initialized) PerformCreate();
                else if (state == State.Created) PerformStart();
                else PerformResume();
            }
            while (state > target && state != State.Destroyed)
            {
                if (state == State.Resumed) PerformPause();
                else if (state == State.Started) PerformStop();
                else break;
            }
        }

        internal void DeliverResult()
        {
            ResultTarget?.Invoke(RequestCode, resultCode, resultData);
            ResultTarget = null;
        }

        void CreateMenu()
        {
            var menu = new Menu();
            if (OnCreateOptionsMenu(menu))
            {
                OnPrepareOptionsMenu(menu);
                optionsMenu = menu;
            }
            else
                optionsMenu = new Menu();
        }

        // The Phone's `menu ID`: select an options-menu (or action-bar home) item.
        public bool SelectMenuItem(int id)
        {
            if (optionsMenu == null)
                CreateMenu();
            OnPrepareOptionsMenu(optionsMenu);
            var item = optionsMenu.FindItem(id) ?? (id == Android.Resource.Id.Home ? new MenuItem(0, id, "home") : null);
            if (item == null || !item.IsVisible || !item.IsEnabled)
                return false;
            OnOptionsItemSelected(item);
            return true;
        }

        internal string Label => GetType().GetCustomAttribute<ActivityAttribute>()?.Label;
    }

    // The system's activity stack (the one task).
    internal static class ActivityStack
    {
        static List<Activity> Stack => AndroidHost.Activities;

        public static void Start(Context from, Intent intent, int requestCode, Action<int, Result, Intent> resultTarget = null)
        {
            intent = new Intent(intent);
            var type = intent.Component?.ClassType ?? ResolveImplicit(intent);
            if (type == null)
            {
                // An intent that no activity of the app handles is not launched here, while on
                // Android another app's activity would start or ActivityNotFoundException would be
                // thrown. The intent is handed to AndroidHost.Started instead. When a result is
                // wanted, a handler registered in SystemActivities for the action answers after a
                // post, or the result is Canceled with no data.
                AndroidHost.Started("activity " + Describe(intent));
                var target = intent.Action == Intent.ActionChooser ? (Intent)intent.GetParcelableExtra(Intent.ExtraIntent) ?? intent : intent;
                if (requestCode >= 0 && resultTarget != null)
                {
                    AndroidHost.SystemActivities.TryGetValue(target.Action ?? "", out var answer);
                    AndroidHost.Post(() =>
                    {
                        var r = answer?.Invoke(target) ?? Tuple.Create(Result.Canceled, (Intent)null);
                        resultTarget(requestCode, r.Item1, r.Item2);
                    });
                }
                return;
            }
            AndroidHost.Post(() => Launch(type, intent, requestCode, resultTarget));
        }

        static string Describe(Intent i) =>
            i.Action == Intent.ActionChooser ? "chooser " + i.GetParcelableExtra(Intent.ExtraIntent) : i.ToString();

        static Type ResolveImplicit(Intent intent)
        {
            if (intent.Action == null || AndroidHost.AppAssembly == null)
                return null;
            string data = intent.Data?.ToString();
            return AndroidHost.AppAssembly.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action) && intent.Action != Intent.ActionMain
                    && (f.DataScheme == null ? data == null : data != null && data.StartsWith(f.DataScheme + "://" + f.DataHost + (f.DataPath ?? f.DataPathPrefix ?? "")))));
        }

        static void Launch(Type type, Intent intent, int requestCode, Action<int, Result, Intent> resultTarget)
        {
            var prev = AndroidHost.TopActivity;
            var flags = intent.Flags;
            var existing = Stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
            if ((flags & ActivityFlags.ReorderToFront) != 0 && existing != null && (flags & ActivityFlags.ClearTop) == 0)
            {
                if (existing == prev)
                    return;
                prev?.MoveTo(Activity.State.Started);
                Stack.Remove(existing);
                Stack.Add(existing);
                existing.MoveTo(Activity.State.Resumed);
                prev?.MoveTo(Activity.State.Created);
                return;
            }
            if ((flags & ActivityFlags.SingleTop) != 0 && prev != null && prev.GetType() == type && !prev.IsFinishing)
            {
                prev.MoveTo(Activity.State.Started);
                // This stub replaces Intent directly and never calls OnNewIntent. Android calls
                // OnNewIntent on a single-top activity that is reused this way and leaves its
                // Intent unchanged unless it is set explicitly.
                prev.Intent = intent;
                prev.MoveTo(Activity.State.Resumed);
                return;
            }
            var toClose = new List<Activity>();
            if ((flags & ActivityFlags.ClearTask) != 0 && (flags & ActivityFlags.NewTask) != 0)
                toClose.AddRange(Stack);
            else if ((flags & ActivityFlags.ClearTop) != 0 && existing != null)
                toClose.AddRange(Stack.Skip(Stack.IndexOf(existing)));

            prev?.MoveTo(Activity.State.Started);
            var a = (Activity)Activator.CreateInstance(type, true);
            a.Intent = intent;
            a.Title = a.Label;
            a.RequestCode = requestCode;
            a.ResultTarget = requestCode >= 0 ? resultTarget : null;
            Stack.Add(a);
            AndroidHost.RunSafely(() => a.MoveTo(Activity.State.Resumed));
            if (a.IsFinishing)
                return;
            foreach (var c in toClose)
                Close(c);
            if (prev != null && Stack.Contains(prev))
            {
                prev.MoveTo(Activity.State.Created);
                if ((prev.Intent.Flags & ActivityFlags.NoHistory) != 0)
                    prev.Finish();
            }
        }

        static void Close(Activity a)
        {
            Stack.Remove(a);
            AndroidHost.RunSafely(() => a.MoveTo(Activity.State.Destroyed));
        }

        // A finishing activity leaves the stack; the one below it gets the result and resumes.
        public static void Finished(Activity a)
        {
            if (!Stack.Contains(a))
                return;
            bool wasTop = a == AndroidHost.TopActivity;
            if (wasTop)
                AndroidHost.RunSafely(() => a.MoveTo(Activity.State.Started));
            Stack.Remove(a);
            AndroidHost.RunSafely(a.DeliverResult);
            if (wasTop && AndroidHost.TopActivity != null)
            {
                var next = AndroidHost.TopActivity;
                AndroidHost.RunSafely(() => next.MoveTo(Activity.State.Resumed));
            }
            AndroidHost.RunSafely(() => a.MoveTo(Activity.State.Destroyed));
        }
    }
}
