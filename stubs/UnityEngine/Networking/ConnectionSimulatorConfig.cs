// Stands in for UNET's NetworkTransport API (UnityEngine.Networking): the delays (ms) and the
// packet loss (percent) that NetworkTransport.ConnectWithSimulator applies to one connection, in
// both directions. A packet waits min + a random part, so that delays average avg.
using System;

namespace UnityEngine.Networking
{
    public class ConnectionSimulatorConfig
    {
        private readonly int outMinDelay, outAvgDelay, inMinDelay, inAvgDelay;
        private readonly float packetLossPercentage;

        public ConnectionSimulatorConfig(int outMinDelay, int outAvgDelay, int inMinDelay, int inAvgDelay, float packetLossPercentage)
        {
            this.outMinDelay = outMinDelay;
            this.outAvgDelay = outAvgDelay;
            this.inMinDelay = inMinDelay;
            this.inAvgDelay = inAvgDelay;
            this.packetLossPercentage = packetLossPercentage;
        }

        internal bool Lose(System.Random random)
        {
            return random.NextDouble() * 100 < packetLossPercentage;
        }

        internal int OutDelay(System.Random random)
        {
            return Delay(random, outMinDelay, outAvgDelay);
        }

        internal int InDelay(System.Random random)
        {
            return Delay(random, inMinDelay, inAvgDelay);
        }

        // The longest delay either way, so that waits for an answer can allow for it.
        internal int MaxRoundTrip
        {
            get { return Math.Max(outMinDelay, 2 * outAvgDelay - outMinDelay) + Math.Max(inMinDelay, 2 * inAvgDelay - inMinDelay); }
        }

        private static int Delay(System.Random random, int min, int avg)
        {
            if (avg <= min)
                return Math.Max(0, min);
            return Math.Max(0, min + (int)(random.NextDouble() * 2 * (avg - min)));
        }
    }
}
