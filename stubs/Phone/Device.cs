// The phone the tests hold: starts the app in this process and plays the user's part through the same
// commands as the console phone (see DESIGN.md, "The Phone").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Views;
using Android.Widget;

namespace Phone
{
    public sealed class Device
    {
        public string DataDir { get; private set; }

        // Starts the app with its data folder (HOME points there, so the app's Personal folder is in it).
        public void Start(string dataDir) => Start(dataDir, Assembly.Load("DalveTia"));

        public void Start(string dataDir, Assembly app)
        {
            DataDir = Path.GetFullPath(dataDir);
            // The app keeps its database in the Personal (Documents) folder, which must exist.
            Directory.CreateDirectory(Path.Combine(DataDir, "Documents"));
            Environment.SetEnvironmentVariable("HOME", DataDir);
            // The gallery: picking a picture gives the newest image in DIR/Pictures (none there: canceled).
            AndroidHost.SystemActivities[Android.Content.Intent.ActionGetContent] = i =>
            {
                var dir = new DirectoryInfo(Path.Combine(DataDir, "Pictures"));
                var file = dir.Exists ? dir.GetFiles().OrderBy(f => f.LastWriteTimeUtc).LastOrDefault() : null;
                return file == null ? Tuple.Create(Result.Canceled, (Android.Content.Intent)null)
                    : Tuple.Create(Result.Ok, new Android.Content.Intent().SetData(Android.Net.Uri.Parse("file://" + file.FullName)));
            };
            AndroidHost.Start(app, DataDir);
            Devices.StandInDevices.Load(DataDir);
            AndroidHost.WaitIdle(0, 5000);
        }

        public void Stop() => AndroidHost.Stop();

        // Runs one command line and returns what the phone prints for it.
        public string Run(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return "";
            int errors = AndroidHost.Errors.Count;
            string result;
            try
            {
                string cmd = parts[0], arg = parts.Length > 1 ? parts[1] : null, rest = parts.Length > 2 ? parts[2] : null;
                switch (cmd)
                {
                    case "screen": return AndroidHost.Invoke(Screen);
                    case "wait":
                        int ms = arg == null ? 0 : (int)(double.Parse(arg, System.Globalization.CultureInfo.InvariantCulture) * 1000);
                        AndroidHost.WaitIdle(ms, ms + 30000);
                        result = "ok";
                        break;
                    case "alarm":
                        int fired = AndroidHost.Invoke(() => AlarmManager.FireDue(arg == "all"));
                        result = "fired " + fired;
                        break;
                    case "notification":
                        result = AndroidHost.Invoke(() => NotificationManager.Open(int.Parse(arg))) ? "ok" : "error: no notification #" + arg;
                        break;
                    default:
                        result = AndroidHost.Invoke(() => Act(cmd, arg, rest));
                        break;
                }
                AndroidHost.Drain(2000);
            }
            catch (Exception e)
            {
                result = "error: " + e.GetType().Name + ": " + e.Message;
            }
            lock (AndroidHost.Errors)
                foreach (var e in AndroidHost.Errors.Skip(errors))
                    result += "\nerror: " + e;
            return result;
        }

        string Act(string cmd, string arg, string rest)
        {
            var dialog = TopDialog;
            switch (cmd)
            {
                case "tap":
                    if (arg.StartsWith("tab:"))
                    {
                        var tab = AndroidHost.TopActivity?.ActionBar?.GetTabAt(int.Parse(arg.Substring(4)));
                        if (tab == null)
                            return "error: no tab " + arg;
                        tab.Select();
                        return "ok";
                    }
                    // A finger down and up: touch handlers see it first, else it ends in a click.
                    var tapped = Find(arg);
                    tapped.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 0, 0, 0));
                    if (!tapped.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, 0, 0, 0)))
                        tapped.PerformClick();
                    return "ok";
                case "type":
                    var edit = Find(arg) as TextView ?? throw new InvalidOperationException(arg + " is not a text field");
                    edit.Text = rest ?? "";
                    return "ok";
                case "check":
                    var cb = Find(arg) as CompoundButton ?? throw new InvalidOperationException(arg + " is not a CompoundButton");
                    bool on = rest == "on";
                    if (cb.Checked != on)
                        cb.PerformClick();
                    return "ok";
                case "pick":
                    return Pick(Find(arg), rest);
                case "item":
                    return Item(Find(arg), int.Parse(rest));
                case "drag":
                    // A finger put down at the view's left edge, moved DX pixels right and lifted.
                    var dragged = Find(arg);
                    float dx = float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture);
                    foreach (var (action, x) in new[] { (MotionEventActions.Down, 0f), (MotionEventActions.Move, dx), (MotionEventActions.Up, dx) })
                        dragged.DispatchTouchEvent(MotionEvent.Obtain(0, 0, action, x, 0, 0));
                    return "ok";
                case "swipe":
                    // A pager swiped left shows its next page, swiped right its previous one.
                    if (Find(arg) is Android.Support.V4.View.ViewPager pager && (rest == "left" || rest == "right"))
                    {
                        pager.SetCurrentItem(pager.CurrentItem + (rest == "left" ? 1 : -1), true);
                        return "ok";
                    }
                    var row = (rest ?? "").Split(' ');
                    if (!(Find(arg) is DalvaNix.SwipeListView.SwipeListView swipeList) || row.Length != 2 || (row[1] != "left" && row[1] != "right"))
                        return "error: swipe needs a swipe list, a row and left or right";
                    swipeList.SwipeRow(int.Parse(row[0]), row[1] == "right");
                    return "ok";
                case "menu":
                    var top = AndroidHost.TopActivity ?? throw new InvalidOperationException("no activity");
                    int id = arg == "home" ? Android.Resource.Id.Home : AndroidHost.ResourceId("id", arg);
                    return top.SelectMenuItem(id) ? "ok" : "error: no menu item " + arg;
                case "dialog":
                    if (!(dialog is AlertDialog alert))
                        return "error: no dialog with buttons";
                    bool done = arg == "positive" ? alert.PressButton(Android.Content.DialogButtonType.Positive)
                        : arg == "negative" ? alert.PressButton(Android.Content.DialogButtonType.Negative)
                        : arg == "neutral" ? alert.PressButton(Android.Content.DialogButtonType.Neutral)
                        : alert.PickItem(int.Parse(arg));
                    return done ? "ok" : "error: the dialog has no " + arg;
                case "back":
                    if (dialog != null)
                        dialog.OnBackPressed();
                    else
                        (AndroidHost.TopActivity ?? throw new InvalidOperationException("no activity")).OnBackPressed();
                    return "ok";
                default:
                    return "error: unknown command " + cmd;
            }
        }

        static Dialog TopDialog
        {
            get { lock (AndroidHost.Dialogs) return AndroidHost.Dialogs.LastOrDefault(); }
        }

        // The visible view with that Resource.Id name: in the open dialog first, then the top activity.
        // ID#N names the N-th (from 0) visible view with that id, e.g. a checkbox in row N of a list.
        static View Find(string idName)
        {
            int nth = 0, hash = idName.IndexOf('#');
            if (hash > 0)
            {
                nth = int.Parse(idName.Substring(hash + 1));
                idName = idName.Substring(0, hash);
            }
            int id = AndroidHost.ResourceId("id", idName);
            if (id == 0)
                throw new InvalidOperationException("no id named " + idName);
            foreach (var root in Roots())
            {
                var v = FindVisible(root, id, ref nth);
                if (v != null)
                {
                    if (!v.Enabled)
                        throw new InvalidOperationException(idName + " is disabled");
                    return v;
                }
            }
            throw new InvalidOperationException("no visible view " + idName);
        }

        static IEnumerable<View> Roots()
        {
            var dialog = TopDialog;
            if (dialog != null)
            {
                if (dialog.ContentView != null)
                    yield return dialog.ContentView;
                yield break;
            }
            var a = AndroidHost.TopActivity;
            if (a == null)
                yield break;
            if (a.ActionBar != null && a.ActionBar.IsShowing && a.ActionBar.CustomView != null)
                yield return a.ActionBar.CustomView;
            if (a.ContentView != null)
                yield return a.ContentView;
        }

        static View FindVisible(View v, int id, ref int skip)
        {
            if (v.Visibility != ViewStates.Visible)
                return null;
            if (v.Id == id && skip-- == 0)
                return v;
            if (v is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++)
                {
                    // A pager's pages beside the current one are off screen.
                    if (v is Android.Support.V4.View.ViewPager && g.GetChildAt(i).Left != 0)
                        continue;
                    var found = FindVisible(g.GetChildAt(i), id, ref skip);
                    if (found != null)
                        return found;
                }
            return null;
        }

        static string Pick(View v, string value)
        {
            switch (v)
            {
                case NumberPicker np:
                    var shown = np.GetDisplayedValues();
                    int index = shown == null ? -1 : Array.IndexOf(shown, value);
                    np.SetValueInternal(index >= 0 ? np.MinValue + index : int.Parse(value), true);
                    return "ok";
                case SeekBar sb:
                    sb.DragTo(int.Parse(value));
                    return "ok";
                case TimePicker tp:
                    var hm = value.Split(':');
                    tp.CurrentHour = new Java.Lang.Integer(int.Parse(hm[0]));
                    tp.CurrentMinute = new Java.Lang.Integer(int.Parse(hm[1]));
                    return "ok";
                case Spinner sp:
                    int pos = -1;
                    for (int i = 0; i < sp.Count && pos < 0; i++)
                        if (sp.GetItemAtPosition(i)?.ToString() == value)
                            pos = i;
                    sp.SetSelection(pos >= 0 ? pos : int.Parse(value));
                    return "ok";
                default:
                    return "error: cannot pick on " + v.GetType().Name;
            }
        }

        static string Item(View v, int n)
        {
            if (!(v is AdapterView list))
                return "error: " + v.GetType().Name + " has no rows";
            if (n < 0 || n >= list.Count)
                return "error: no row " + n;
            int child = n - list.FirstVisiblePosition;
            list.PerformItemClick(child >= 0 && child < list.ChildCount ? list.GetChildAt(child) : null, n, list.GetItemIdAtPosition(n));
            return "ok";
        }

        // ---- the screen ----
        string Screen()
        {
            var sb = new StringBuilder();
            var a = AndroidHost.TopActivity;
            if (a == null)
                sb.AppendLine("activity: (none)");
            else
            {
                sb.AppendLine("activity: " + a.GetType().Name);
                var bar = a.ActionBar;
                if (bar != null && bar.IsShowing)
                {
                    if ((bar.DisplayOptions & ActionBarDisplayOptions.ShowTitle) != 0 && bar.Title != null)
                        sb.AppendLine("title: " + bar.Title);
                    if ((bar.DisplayOptions & ActionBarDisplayOptions.ShowCustom) != 0 && bar.CustomView != null)
                    {
                        sb.AppendLine("action bar:");
                        Describe(bar.CustomView, 1, sb);
                    }
                    for (int i = 0; i < bar.TabCount; i++)
                        sb.AppendLine("  tab:" + i + (bar.GetTabAt(i) == bar.SelectedTab ? " (selected)" : "")
                            + (bar.GetTabAt(i).Text != null ? " " + bar.GetTabAt(i).Text : ""));
                }
                if (a.OptionsMenu != null && a.OptionsMenu.Size() > 0)
                {
                    var items = Enumerable.Range(0, a.OptionsMenu.Size()).Select(a.OptionsMenu.GetItem)
                        .Where(i => i.IsVisible).Select(i => IdName(i.ItemId) + " \"" + i.Title + "\"");
                    sb.AppendLine("menu: " + string.Join(", ", items));
                }
                sb.AppendLine("views:");
                if (a.ContentView != null)
                    Describe(a.ContentView, 1, sb);
            }
            lock (AndroidHost.Dialogs)
                foreach (var d in AndroidHost.Dialogs)
                {
                    sb.AppendLine("dialog: " + d.Describe());
                    if (d.ContentView != null)
                        Describe(d.ContentView, 1, sb);
                }
            if (AndroidHost.Hud != null)
                sb.AppendLine("hud: " + AndroidHost.Hud);
            Drain(AndroidHost.Toasts, "toast", sb);
            Drain(AndroidHost.Notifications, "notification", sb);
            Drain(AndroidHost.StartedIntents, "started", sb);
            return sb.ToString().TrimEnd();
        }

        static void Drain(List<string> list, string label, StringBuilder sb)
        {
            lock (list)
            {
                foreach (var s in list)
                    sb.AppendLine(label + ": " + s);
                list.Clear();
            }
        }

        static string IdName(int id)
        {
            string n = id > 0 ? AndroidHost.ResourceName(id) : null;
            return n == null ? "-" : n.Substring(n.IndexOf('/') + 1);
        }

        // One line per visible view that has an id or shows something; nested by depth.
        static void Describe(View v, int depth, StringBuilder sb)
        {
            if (v.Visibility != ViewStates.Visible)
                return;
            string value = Value(v);
            bool shown = v.Id > 0 && AndroidHost.ResourceName(v.Id) != null || value != null;
            if (shown)
            {
                sb.Append(new string(' ', depth * 2)).Append(IdName(v.Id)).Append(' ').Append(v.GetType().Name);
                if (value != null)
                    sb.Append(' ').Append(value);
                if (!v.Enabled)
                    sb.Append(" (disabled)");
                sb.AppendLine();
                depth++;
            }
            if (v is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++)
                {
                    // A pager shows only its current page (the others are laid out beside it).
                    if (v is Android.Support.V4.View.ViewPager && g.GetChildAt(i).Left != 0)
                        continue;
                    if (v is AdapterView)
                        sb.Append(new string(' ', depth * 2)).AppendLine("row " + i + ":");
                    Describe(g.GetChildAt(i), depth + (v is AdapterView ? 1 : 0), sb);
                }
        }

        static string Quote(string s) => "\"" + (s ?? "").Replace("\n", "\\n") + "\"";

        static string Value(View v)
        {
            switch (v)
            {
                case CompoundButton c: return (c.Checked ? "[x] " : "[ ] ") + Quote(c.Text);
                case EditText e: return Quote(e.Text) + (string.IsNullOrEmpty(e.Text) && !string.IsNullOrEmpty(e.Hint) ? " hint " + Quote(e.Hint) : "");
                case TextView t: return string.IsNullOrEmpty(t.Text) ? null : Quote(t.Text);
                case NumberPicker np:
                    var shown = np.GetDisplayedValues();
                    int i = np.Value - np.MinValue;
                    return "value=" + np.Value + (shown != null && i >= 0 && i < shown.Length ? " " + Quote(shown[i]) : "");
                case ProgressBar p: return "progress=" + p.Progress + "/" + p.Max;
                case TimePicker tp: return "time=" + tp.CurrentHour.IntValue().ToString("00") + ":" + tp.CurrentMinute.IntValue().ToString("00");
                case Spinner s:
                    int pos = s.SelectedItemPosition;
                    return "selected=" + pos + (pos >= 0 && pos < s.Count ? " " + Quote(s.GetItemAtPosition(pos)?.ToString()) : "");
                case AdapterView l: return "rows=" + l.Count;
                // A bar chart: its bars by group, each group led by its header.
                case global::BarChart.BarChartView c when c.ItemsSource != null:
                    return "bars " + string.Join(" | ", c.ItemsSource.GroupBy(b => b.GroupIndex)
                        .Select(g => (g.First().GroupHeader + " " + string.Join(" ", g.Select(b => b.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)))).Trim()));
                default: return null;
            }
        }
    }
}
