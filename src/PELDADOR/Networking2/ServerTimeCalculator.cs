/*
 * Estimates the server clock from timestamps received over the network, using local Unity
 * Time.time to move forward between packets. ServerTime is the last received value plus the local
 * time elapsed since it arrived. SmoothedServerTime keeps its own base, which is pulled down at
 * once when it runs ahead and eased each Update toward the last received value. The Delayed
 * variants subtract a fixed delay. ReceiveTime and Update share the base and the receive
 * timestamp.
 */
using System.Linq;
using UnityEngine;

namespace PELDADOR.Networking2
{
    public class ServerTimeCalculator
    {
        private float missSafety;
        private float _LastReceived;
        private float _LastSmoothedServerTime;
        private float _MinimumDelay;
        /// <summary>
        /// Holds the last 100 differences between the smoothed estimate and each arriving server
        /// time, newest first.
        /// </summary>
        private LastValues<float> _LastTimingMisses = new LastValues<float>(100);

        public ServerTimeCalculator()
        {
            _MinimumDelay = 0.125f;
        }
        public ServerTimeCalculator(float minimumDelay)
        {
            _MinimumDelay = minimumDelay;
        }

        public float DelayedServerTime
        {
            get
            {
                // Example: with ServerTime 10.0 and the default delay 0.125, this returns 9.875.
                return ServerTime - _MinimumDelay;
            }
        }

        public float DelayedSmoothedServerTime
        {
            get
            {
                return SmoothedServerTime - _MinimumDelay;
            }
        }

        public float ServerTime
        {
            get
            {
                return LastServerTime + _TimeSinceLastReceivedTime;
            }
        }

        public float SmoothedServerTime
        {
            get
            {
                return _LastSmoothedServerTime + _TimeSinceLastReceivedTime;
            }
        }

        public float LastServerTime { get; private set; }

        public void ReceiveTime(float serverTime)
        {
            // _LastReceived starts at 0, so a zero value marks the first packet, which seeds the
            // smoothed base directly.
            if (Mathf.Approximately(_LastReceived, 0))
            {
                // first received time
                _LastSmoothedServerTime = serverTime;
            }
            else
            {
                // timeSinceLastReceivedTime == time.time - lastreceived
                // smoothed = lastsmoothed + timeSinceLastReceivedTime
                // must compare it to serverTime == lastServerTime + timeSinceLastReceivedTime
                // -> additional packet offset = smoothed - serverTime
                float timeMiss = (SmoothedServerTime) - serverTime;

                // Example: smoothed 10.2 and arriving 10.0 give a miss of 0.2, so the base drops
                // by 0.2. A late packet gives a negative miss and leaves the base unchanged.
                if (timeMiss > 0.0f)
                {
                    // lower down smoothed time
                    _LastSmoothedServerTime -= timeMiss;
                }

                _LastTimingMisses.Add(timeMiss);

                // calculate maximum miss
                float miss = _LastTimingMisses.Values.Max();

                // apply with a security factor
                missSafety = miss * 1.5f;

                // should not below 0
                if (missSafety < 0.0f)
                {
                    missSafety = 0.0f;
                }

                missSafety = 0.0f;

                // late receiving or not, we should always make our time progress, approximately
                _LastSmoothedServerTime += _TimeSinceLastReceivedTime;
            }

            _LastReceived = Time.time;
            LastServerTime = serverTime;
        }

        public void Update(float deltaTime)
        {
            float shouldBeServerTime = LastServerTime - (missSafety);

            // The lerp factor is deltaTime/20. At 60 frames per second that is about 0.0008 per
            // frame, so the base closes the gap to LastServerTime only slowly.
            _LastSmoothedServerTime = Mathf.Lerp(_LastSmoothedServerTime, shouldBeServerTime, deltaTime / 20.0f);
        }

        private float _TimeSinceLastReceivedTime
        {
            get
            {
                return Time.time - _LastReceived;
            }
        }
    }
}
