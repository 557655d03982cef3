// Stands in for Android.App.Fragment, FragmentManager, FragmentTransaction and DialogFragment (the
// machinery is in FragmentCore.cs).
using System;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Fragment : FragmentCore
    {
        public Fragment() { }

        protected Fragment(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public Activity Activity => HostActivity;

        public FragmentManager FragmentManager => manager as FragmentManager;
    }

    public class FragmentManager : FragmentManagerCore
    {
        internal FragmentManager(Activity activity) : base(activity) { }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentByTag(string tag) => (Fragment)FindByTag(tag);

        public Fragment FindFragmentById(int id) => (Fragment)FindById(id);

        public bool ExecutePendingTransactions() => ExecutePending();
    }

    public class FragmentTransaction : FragmentTransactionCore
    {
        internal FragmentTransaction(FragmentManager manager) : base(manager) { }

        public FragmentTransaction Add(Fragment fragment, string tag) { Op(() => Manager.Add(fragment, 0, tag)); return this; }
        public FragmentTransaction Add(int containerViewId, Fragment fragment) { Op(() => Manager.Add(fragment, containerViewId, null)); return this; }
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) { Op(() => Manager.Add(fragment, containerViewId, tag)); return this; }
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) { Op(() => Manager.Replace(containerViewId, fragment, null)); return this; }
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) { Op(() => Manager.Replace(containerViewId, fragment, tag)); return this; }
        public FragmentTransaction Remove(Fragment fragment) { Op(() => Manager.Remove(fragment)); return this; }
        public FragmentTransaction Show(Fragment fragment) { Op(() => fragment.SetHidden(false)); return this; }
        public FragmentTransaction Hide(Fragment fragment) { Op(() => fragment.SetHidden(true)); return this; }
        /// <summary>
        /// Returns this without recording the transition, unlike Android, which uses it to animate
        /// the fragments this transaction adds, removes, shows or hides.
        /// </summary>
        public FragmentTransaction SetTransition(int transit) => this;
        public FragmentTransaction DisallowAddToBackStack() => this;
    }

    public class DialogFragment : Fragment
    {
        public DialogFragment() { }

        protected DialogFragment(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public Dialog Dialog { get; private set; }
        /// <summary>
        /// Setting this after the dialog exists has no effect on it, because the value is applied
        /// only when the dialog is created; Android's setCancelable also updates a dialog that is
        /// already showing.
        /// </summary>
        public bool Cancelable { get; set; } = true;
        public bool ShowsDialog { get; set; } = true;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        public virtual void Show(FragmentManager manager, string tag) => manager.BeginTransaction().Add(this, tag).Commit();

        public virtual int Show(FragmentTransaction transaction, string tag) => transaction.Add(this, tag).Commit();

        public virtual void Dismiss()
        {
            var d = Dialog;
            Dialog = null;
            d?.Dismiss();
            if (FragmentManager != null && IsAdded)
                FragmentManager.BeginTransaction().Remove(this).CommitAllowingStateLoss();
        }

        public void DismissAllowingStateLoss() => Dismiss();

        public virtual void OnDismiss(Android.Content.IDialogInterface dialog) { }

        public virtual void OnCancel(Android.Content.IDialogInterface dialog) { }

        internal override bool AttachesView => !ShowsDialog;

        internal override void AfterActivityCreated()
        {
            if (!ShowsDialog)
                return;
            Dialog = OnCreateDialog(null);
            if (View != null)
                Dialog.SetContentView(View);
            Dialog.SetCancelable(Cancelable);
            Dialog.CancelEvent += (s, e) => OnCancel(Dialog);
            Dialog.DismissEvent += (s, e) =>
            {
                OnDismiss((Android.Content.IDialogInterface)s);
                if (Dialog != null)
                    Dismiss();
            };
        }

        internal override void AfterStart() => Dialog?.Show();

        internal override void BeforeStop() => Dialog?.Hide();

        internal override void BeforeDestroyView()
        {
            var d = Dialog;
            Dialog = null;
            d?.Dismiss();
        }
    }
}
