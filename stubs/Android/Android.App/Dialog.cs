// Stands in for Android.App.Dialog, AlertDialog(.Builder) and ProgressDialog: a shown dialog is the top of
// AndroidHost.Dialogs (the Phone prints it and presses its buttons or items; its views can be tapped).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        bool cancelable = true;

        public Dialog(Context context) { Context = context; }

        /// <summary>
        /// The theme is ignored in this stub, unlike Android, which styles the dialog with it.
        /// </summary>
        public Dialog(Context context, int theme) : this(context) { }

        public Context Context { get; }
        public View ContentView { get; private set; }
        public string Title { get; private set; }
        public bool IsShowing { get; private set; }
        public Activity OwnerActivity { get; set; }

        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;
        public event EventHandler ShowEvent;

        public virtual void SetContentView(int layoutResId) => SetContentView(LayoutInflater.From(Context).Inflate(layoutResId, null));

        public virtual void SetContentView(View view) => ContentView = view;

        public View FindViewById(int id) => ContentView?.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

        public virtual void SetTitle(string title) => Title = title;

        public virtual void SetTitle(int titleId) => Title = Context.Resources.GetString(titleId);

        public void SetCancelable(bool flag) => cancelable = flag;

        /// <summary>
        /// Does nothing in this stub; on Android a touch outside the window then cancels the
        /// dialog.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }

        /// <summary>
        /// Always true in this stub, unlike Android, which reports whether the feature is supported
        /// and throws once content has been set.
        /// </summary>
        public bool RequestWindowFeature(int featureId) => true;

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }

        bool created;

        public virtual void Show()
        {
            if (!created)
            {
                created = true;
                OnCreate(null);
            }
            if (IsShowing)
                return;
            IsShowing = true;
            lock (AndroidHost.Dialogs)
                AndroidHost.Dialogs.Add(this);
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Hide()
        {
            IsShowing = false;
            lock (AndroidHost.Dialogs)
                AndroidHost.Dialogs.Remove(this);
        }

        public virtual void Dismiss()
        {
            bool was;
            lock (AndroidHost.Dialogs)
                was = AndroidHost.Dialogs.Remove(this);
            IsShowing = false;
            if (was)
                DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        // The back key: cancels a cancelable dialog.
        public virtual void OnBackPressed()
        {
            if (cancelable)
                Cancel();
        }

        // What the Phone prints for the dialog (besides its views).
        public virtual string Describe() => "Dialog" + (Title != null ? " \"" + Title + "\"" : "");
    }

    public class AlertDialog : Dialog
    {
        internal string Message;
        internal int IconId;
        internal readonly string[] ButtonTexts = new string[3];
        internal readonly EventHandler<DialogClickEventArgs>[] ButtonHandlers = new EventHandler<DialogClickEventArgs>[3];
        internal string[] Items;
        internal EventHandler<DialogClickEventArgs> ItemsHandler;

        protected AlertDialog(Context context) : base(context) { }

        public void SetMessage(string message) => Message = message;

        public void SetIcon(int iconId) => IconId = iconId;

        public void SetView(View view) => SetContentView(view);

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            ButtonTexts[-1 - whichButton] = text;
            ButtonHandlers[-1 - whichButton] = handler;
        }

        // The Phone's `dialog positive|negative|neutral`: runs the button's handler and dismisses.
        public bool PressButton(DialogButtonType which)
        {
            int i = -1 - (int)which;
            if (ButtonTexts[i] == null)
                return false;
            ButtonHandlers[i]?.Invoke(this, new DialogClickEventArgs((int)which));
            Dismiss();
            return true;
        }

        // The Phone's `dialog N`: picks item N and dismisses.
        public bool PickItem(int n)
        {
            if (Items == null || n < 0 || n >= Items.Length)
                return false;
            ItemsHandler?.Invoke(this, new DialogClickEventArgs(n));
            Dismiss();
            return true;
        }

        public override string Describe()
        {
            var parts = new List<string> { "AlertDialog" + (Title != null ? " \"" + Title + "\"" : "") };
            if (Message != null)
                parts.Add("  message: " + Message);
            if (Items != null)
                for (int i = 0; i < Items.Length; i++)
                    parts.Add("  item " + i + ": " + Items[i]);
            string[] names = { "positive", "negative", "neutral" };
            for (int i = 0; i < 3; i++)
                if (ButtonTexts[i] != null)
                    parts.Add("  [" + names[i] + "] " + ButtonTexts[i]);
            return string.Join("\n", parts);
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            string title, message;
            int icon;
            View view;
            bool cancelable = true;
            string[] items;
            EventHandler<DialogClickEventArgs> itemsHandler;
            readonly string[] texts = new string[3];
            readonly EventHandler<DialogClickEventArgs>[] handlers = new EventHandler<DialogClickEventArgs>[3];

            public Builder(Context context) { this.context = context; }

            /// <summary>
            /// The theme is ignored here, as in Dialog's constructor, unlike Android.
            /// </summary>
            public Builder(Context context, int theme) : this(context) { }

            public Context Context => context;

            public Builder SetTitle(string t) { title = t; return this; }
            public Builder SetTitle(int id) => SetTitle(context.Resources.GetString(id));
            public Builder SetMessage(string m) { message = m; return this; }
            public Builder SetMessage(int id) => SetMessage(context.Resources.GetString(id));
            public Builder SetIcon(int id) { icon = id; return this; }
            public Builder SetView(View v) { view = v; return this; }
            public Builder SetCancelable(bool c) { cancelable = c; return this; }

            public Builder SetItems(string[] list, EventHandler<DialogClickEventArgs> handler)
            {
                items = list;
                itemsHandler = handler;
                return this;
            }

            Builder Button(int i, string text, EventHandler<DialogClickEventArgs> handler)
            {
                texts[i] = text;
                handlers[i] = handler;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(0, text, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(1, text, handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(2, text, handler);
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(0, context.Resources.GetString(textId), handler);
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(1, context.Resources.GetString(textId), handler);
            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(2, context.Resources.GetString(textId), handler);

            public AlertDialog Create()
            {
                var d = new AlertDialog(context) { Message = message, IconId = icon, Items = items, ItemsHandler = itemsHandler };
                if (title != null)
                    d.SetTitle(title);
                if (view != null)
                    d.SetContentView(view);
                d.SetCancelable(cancelable);
                for (int i = 0; i < 3; i++)
                {
                    d.ButtonTexts[i] = texts[i];
                    d.ButtonHandlers[i] = handlers[i];
                }
                return d;
            }

            public AlertDialog Show()
            {
                var d = Create();
                d.Show();
                return d;
            }
        }
    }

    public enum ProgressDialogStyle
    {
        Spinner = 0,
        Horizontal = 1
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }

        public int Progress { get; set; }
        public int Max { get; set; } = 100;
        public ProgressDialogStyle Style { get; private set; }

        public void SetProgressStyle(ProgressDialogStyle style) => Style = style;

        /// <summary>
        /// Ignored in this stub; Android formats the shown progress numbers with it.
        /// </summary>
        public void SetProgressNumberFormat(string format) { }

        /// <summary>
        /// Ignored in this stub; on Android an indeterminate bar does not show the progress value.
        /// </summary>
        public void SetIndeterminate(bool indeterminate) { }

        public override string Describe() =>
            "ProgressDialog" + (Title != null ? " \"" + Title + "\"" : "") + (Message != null ? "\n  message: " + Message : "")
            + (Style == ProgressDialogStyle.Horizontal ? "\n  progress: " + Progress + "/" + Max : "");
    }
}
