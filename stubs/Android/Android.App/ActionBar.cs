// Stands in for Android.App.ActionBar: title, display options, custom view, visibility and tab
// navigation (selecting a tab raises TabSelected with a FragmentTransaction committed afterwards).
using System;
using System.Collections.Generic;
using Android.Views;

namespace Android.App
{
    [Flags]
    public enum ActionBarDisplayOptions
    {
        UseLogo = 1,
        ShowHome = 2,
        HomeAsUp = 4,
        ShowTitle = 8,
        ShowCustom = 16
    }

    public enum ActionBarNavigationMode
    {
        Standard = 0,
        List = 1,
        Tabs = 2
    }

    public class ActionBar : Java.Lang.Object
    {
        readonly Activity activity;
        readonly List<Tab> tabs = new List<Tab>();
        string title;

        internal ActionBar(Activity activity) { this.activity = activity; }

        public View CustomView { get; private set; }
        public ActionBarDisplayOptions DisplayOptions { get; set; } = ActionBarDisplayOptions.ShowHome | ActionBarDisplayOptions.ShowTitle;
        public ActionBarNavigationMode NavigationMode { get; set; }
        public bool IsShowing { get; private set; } = true;
        public Tab SelectedTab { get; private set; }
        public int TabCount => tabs.Count;
        public IReadOnlyList<Tab> Tabs => tabs;

        public string Title
        {
            get => title ?? activity.Title;
            set => title = value;
        }

        public void SetTitle(int resId) => Title = activity.GetString(resId);

        public void SetCustomView(int resId) => CustomView = LayoutInflater.From(activity).Inflate(resId, null);

        public void SetCustomView(View view) => CustomView = view;

        public void SetDisplayOptions(ActionBarDisplayOptions options) => DisplayOptions = options;

        public void SetDisplayOptions(ActionBarDisplayOptions options, ActionBarDisplayOptions mask) =>
            DisplayOptions = (DisplayOptions & ~mask) | (options & mask);

        void Option(ActionBarDisplayOptions o, bool on) => SetDisplayOptions(on ? o : 0, o);

        public void SetDisplayHomeAsUpEnabled(bool on) => Option(ActionBarDisplayOptions.HomeAsUp, on);
        public void SetDisplayShowHomeEnabled(bool on) => Option(ActionBarDisplayOptions.ShowHome, on);
        public void SetDisplayShowTitleEnabled(bool on) => Option(ActionBarDisplayOptions.ShowTitle, on);
        public void SetDisplayShowCustomEnabled(bool on) => Option(ActionBarDisplayOptions.ShowCustom, on);
        /// <summary>
        /// Empty in this stub. On Android it makes the home button clickable, while here
        /// SelectMenuItem accepts the home id whether or not this was called.
        /// </summary>
        public void SetHomeButtonEnabled(bool on) { }
        public void Hide() => IsShowing = false;
        public void Show() => IsShowing = true;

        public Tab NewTab() => new Tab(this);

        public void AddTab(Tab tab) => AddTab(tab, tabs.Count == 0);

        public void AddTab(Tab tab, bool setSelected)
        {
            tabs.Add(tab);
            if (setSelected)
                SelectTab(tab);
        }

        public Tab GetTabAt(int index) => index >= 0 && index < tabs.Count ? tabs[index] : null;

        public void RemoveAllTabs()
        {
            tabs.Clear();
            SelectedTab = null;
        }

        /// <summary>
        /// This stub raises tab events in every navigation mode. Android raises them only in tab
        /// navigation mode and otherwise just records the tab's position.
        /// </summary>
        public void SelectTab(Tab tab)
        {
            var ft = activity.FragmentManager.BeginTransaction();
            if (SelectedTab == tab)
                tab?.Raise(2, ft);
            else
            {
                SelectedTab?.Raise(1, ft);
                SelectedTab = tab;
                tab?.Raise(0, ft);
            }
            if (!ft.IsEmpty)
                ft.Commit();
        }

        public class TabEventArgs : EventArgs
        {
            public TabEventArgs(FragmentTransaction ft) { FragmentTransaction = ft; }

            public FragmentTransaction FragmentTransaction { get; }
        }

        public class Tab : Java.Lang.Object
        {
            readonly ActionBar bar;

            internal Tab(ActionBar bar) { this.bar = bar; }

            public event EventHandler<TabEventArgs> TabSelected;
            public event EventHandler<TabEventArgs> TabUnselected;
            public event EventHandler<TabEventArgs> TabReselected;

            public int Position => bar.tabs.IndexOf(this);
            public string Text { get; private set; }
            public int Icon { get; private set; }
            public Java.Lang.Object Tag { get; set; }

            public Tab SetText(string text) { Text = text; return this; }
            public Tab SetIcon(int resId) { Icon = resId; return this; }
            public void Select() => bar.SelectTab(this);

            internal void Raise(int kind, FragmentTransaction ft) =>
                (kind == 0 ? TabSelected : kind == 1 ? TabUnselected : TabReselected)?.Invoke(this, new TabEventArgs(ft));
        }
    }
}
