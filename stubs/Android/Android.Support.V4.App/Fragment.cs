// Stands in for the support-v4 fragments: Fragment, FragmentActivity, FragmentManager, FragmentTransaction
// (the machinery is shared with Android.App, see Android.App/FragmentCore.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;

namespace Android.Support.V4.App
{
    public class Fragment : FragmentCore
    {
        public Fragment() { }

        protected Fragment(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public FragmentActivity Activity => HostActivity as FragmentActivity;

        public FragmentManager FragmentManager => manager as FragmentManager;
    }

    public class FragmentActivity : Activity
    {
        FragmentManager supportFragmentManager;

        public FragmentActivity() { }

        protected FragmentActivity(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public FragmentManager SupportFragmentManager => supportFragmentManager ?? (supportFragmentManager = new FragmentManager(this));

        internal override IEnumerable<FragmentManagerCore> FragmentManagers =>
            supportFragmentManager == null ? base.FragmentManagers : base.FragmentManagers.Append(supportFragmentManager);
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
        public FragmentTransaction Attach(Fragment fragment) { Op(() => Manager.Attach(fragment)); return this; }
        public FragmentTransaction Detach(Fragment fragment) { Op(() => Manager.Detach(fragment)); return this; }
    }
}
