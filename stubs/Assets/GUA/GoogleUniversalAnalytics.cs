// Stand-in for the analytics asset's tracker (Strobotnik.GUA): it records each hit it would send
// in `hits`, oldest first, and sends nothing.
using System.Collections.Generic;

namespace Strobotnik.GUA
{
    public class GoogleUniversalAnalytics
    {
        public class Hit
        {
            public string type;        // "screenview" or "event"
            public string screenName;
            public string category, action, label;
            public int value;
        }

        public readonly List<Hit> hits = new List<Hit>();

        public void sendAppScreenHit(string screenName)
        {
            hits.Add(new Hit { type = "screenview", screenName = screenName });
        }

        public void sendEventHit(string eventCategory, string eventAction, string eventLabel = null, int eventValue = -1)
        {
            hits.Add(new Hit { type = "event", category = eventCategory, action = eventAction, label = eventLabel, value = eventValue });
        }
    }
}
