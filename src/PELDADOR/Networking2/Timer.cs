/*
 * Repeating timer that must be polled through Update. Once Duration has passed it raises Event and
 * restarts from the current Time.time, so late polling delays later firings instead of catching
 * up.
 */
using UnityEngine;

namespace PELDADOR.Networking2
{
    public class Timer
    {
        public event TimerHandler Event;

        public float StartTime { get; set; }

        public float Duration { get; set; }

        public Timer(TimerHandler callback, float duration)
        {
            StartTime = Time.time;
            Event += callback;

            Duration = duration;
        }

        public void Update()
        {
            if (StartTime + Duration <= Time.time)
            {
                Event();
                StartTime = Time.time;
            }
        }
    }
}
