// Stands in for Google Analytics' HitBuilders (the app imports Android.Gms.Analytics.HitBuilders as a namespace).
using System.Collections.Generic;

namespace Android.Gms.Analytics.HitBuilders
{
    public class ScreenViewBuilder
    {
        public IDictionary<string, string> Build() => new Dictionary<string, string> { ["&t"] = "screenview" };
    }

    public class EventBuilder
    {
        readonly Dictionary<string, string> hit = new Dictionary<string, string> { ["&t"] = "event" };

        public EventBuilder SetCategory(string category)
        {
            hit["&ec"] = category;
            return this;
        }

        public EventBuilder SetAction(string action)
        {
            hit["&ea"] = action;
            return this;
        }

        public EventBuilder SetLabel(string label)
        {
            hit["&el"] = label;
            return this;
        }

        public IDictionary<string, string> Build() => new Dictionary<string, string>(hit);
    }
}
