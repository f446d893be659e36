// Stand-in for the Surface SMF component that takes PCC's prediction updates; it keeps the last one it received.
using System.Linq;

namespace SurfaceMLService.Devices
{
    public static class SmfInterface
    {
        public static byte[] LastPccPredictionUpdate { get; private set; }

        public static bool SendPccPredictionUpdate(byte[] predictions, int offsetCount)
        {
            LastPccPredictionUpdate = predictions.ToArray();
            return true;
        }
    }
}
