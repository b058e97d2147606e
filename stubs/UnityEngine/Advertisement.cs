// Stand-in for the ad service (UnityEngine.Advertisements): supported, ready once initialised, and Show only
// logs a line. No ad is fetched or shown.
namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        private static bool initialized;
        public static bool isSupported { get { return true; } }
        public static bool allowPrecache;

        public static void Initialize(string gameId, bool testMode = false) { initialized = true; }

        public static bool isReady() { return initialized; }

        public static void Show() { Debug.Log("Advertisement.Show"); }
    }
}
