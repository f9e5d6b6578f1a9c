// Stand-in for the analytics asset's tracker (Strobotnik.GUA): it sends nothing.
namespace Strobotnik.GUA
{
    public class GoogleUniversalAnalytics
    {
        public void sendAppScreenHit(string screenName)
        {
        }

        public void sendEventHit(string eventCategory, string eventAction, string eventLabel = null, int eventValue = -1)
        {
        }
    }
}
