// Stands in for Android.Views.LayoutInflater: builds a view tree from the app's layout XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Util;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        protected LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>
        /// Builds a new inflater on each call, where Android takes one from the context's system
        /// service.
        /// </summary>
        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            string name = AndroidHost.ResourceName(resource);
            XElement el = AndroidHost.LoadXml(name)?.Root ?? throw new InvalidOperationException("Layout not found: " + name);
            if (el.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                {
                    throw new InvalidOperationException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                }
                InflateChildren(el, root);
                return root;
            }
            var attrs = new AttributeSet(el);
            View view = CreateView(el, attrs);
            InflateChildren(el, view as ViewGroup);
            if (root != null && attachToRoot)
            {
                root.AddView(view, root.GenerateLayoutParams(attrs));
                return root;
            }
            // With no root, the view still gets margin layout params from its XML here, whereas
            // Android leaves LayoutParameters null when root is null.
            view.LayoutParameters = root != null ? root.GenerateLayoutParams(attrs) : new ViewGroup.MarginLayoutParams(Context, attrs);
            return view;
        }

        void InflateChildren(XElement parentEl, ViewGroup parent)
        {
            foreach (var el in parentEl.Elements())
            {
                string tag = el.Name.LocalName;
                // Skipped here; in Android, requestFocus gives focus to the parent and tag sets a
                // keyed tag on the parent.
                if (tag == "requestFocus" || tag == "tag")
                {
                    continue;
                }
                if (parent == null)
                {
                    throw new InvalidOperationException(parentEl.Name.LocalName + " is not a ViewGroup but has children");
                }
                // Only the include tag's id and layout params are applied here; Android also
                // applies its visibility.
                if (tag == "include")
                {
                    string layout = el.Attribute("layout")?.Value;
                    XElement inc = AndroidHost.LoadXml(layout.Substring(1))?.Root ?? throw new InvalidOperationException("Layout not found: " + layout);
                    if (inc.Name.LocalName == "merge")
                    {
                        InflateChildren(inc, parent);
                        continue;
                    }
                    var incAttrs = new AttributeSet(inc);
                    View iv = CreateView(inc, incAttrs);
                    InflateChildren(inc, iv as ViewGroup);
                    var own = new AttributeSet(el);
                    int? id = AttributeSet.ResourceRef(own.GetAttributeValue(AttributeSet.AndroidNs, "id"));
                    if (id != null)
                    {
                        iv.Id = id.Value;
                    }
                    parent.AddView(iv, parent.GenerateLayoutParams(own.GetAttributeValue(AttributeSet.AndroidNs, "layout_width") != null ? own : incAttrs));
                    continue;
                }
                var attrs = new AttributeSet(el);
                View v = CreateView(el, attrs);
                InflateChildren(el, v as ViewGroup);
                parent.AddView(v, parent.GenerateLayoutParams(attrs));
            }
        }

        View CreateView(XElement el, AttributeSet attrs)
        {
            string name = el.Name.LocalName == "view" ? el.Attribute("class")?.Value : el.Name.LocalName;
            Type type = FindViewType(name) ?? throw new InvalidOperationException("Unknown view type in layout: " + name);
            View view;
            try
            {
                view = (View)Activator.CreateInstance(type, Context, attrs);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw new InvalidOperationException("Inflating " + name + " failed: " + e.InnerException.Message, e.InnerException);
            }
            int? id = AttributeSet.ResourceRef(attrs.GetAttributeValue(AttributeSet.AndroidNs, "id"));
            if (id != null)
            {
                view.Id = id.Value;
            }
            return view;
        }

        // "TextView" → Android.Widget.TextView (or Android.Views.*); "android.support.v4.view.ViewPager"
        // → Android.Support.V4.View.ViewPager; "DalveTia.ProgressCircle" → the app's own class.
        static Type FindViewType(string name)
        {
            lock (types)
            {
                if (types.TryGetValue(name, out Type t))
                {
                    return t;
                }
                if (!name.Contains('.'))
                {
                    var asm = typeof(View).Assembly;
                    t = asm.GetType("Android.Widget." + name) ?? asm.GetType("Android.Views." + name) ?? asm.GetType("Android.Webkit." + name);
                }
                else
                {
                    var parts = name.Split('.');
                    for (int i = 0; i < parts.Length - 1; i++)
                    {
                        parts[i] = char.ToUpperInvariant(parts[i][0]) + parts[i].Substring(1);
                    }
                    t = AndroidHost.FindType(name) ?? AndroidHost.FindType(string.Join(".", parts));
                }
                types[name] = t;
                return t;
            }
        }
    }
}
