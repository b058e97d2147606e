// Stand-in for Unity's asset-bundle download (WWW.LoadFromCacheOrDownload, AssetBundle, Caching). Only
// file:// URLs: a bundle is a folder of files, and the cache is a folder in the data folder.
using System;
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly string folder;

        internal AssetBundle(string folder) { this.folder = folder; name = Path.GetFileName(folder); }

        public T LoadAsset<T>(string assetName) where T : Object { return Resources.LoadFile(folder, assetName) as T; }

        /// <summary>
        /// The body is empty, so nothing is freed, whereas Unity's Unload frees the bundle and,
        /// given true, also the assets loaded from it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public static class Caching
    {
        internal static string Folder { get { return Path.Combine(Application.persistentDataPath, "BundleCache"); } }

        internal static string CachePath(string url, int version) { return Path.Combine(Folder, Path.GetFileName(url.TrimEnd('/')) + "_" + version); }

        public static bool IsVersionCached(string url, int version) { return File.Exists(Path.Combine(CachePath(url, version), ".complete")); }

        public static bool CleanCache()
        {
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
            return true;
        }
    }

    /// <summary>
    /// A load takes at least one check of isDone; each further check copies one more file of the bundle into the
    /// cache, so progress moves frame by frame.
    /// </summary>
    public class WWW : IDisposable
    {
        private readonly string cacheFolder;
        private readonly string[] files = new string[0];
        private int copied;
        private bool started;
        public string error { get; private set; }
        public AssetBundle assetBundle { get; private set; }

        private WWW(string url, int version)
        {
            cacheFolder = Caching.CachePath(url, version);
            if (!url.StartsWith("file://")) { error = "Only file:// URLs can be loaded: " + url; return; }
            string source = url.Substring("file://".Length);
            if (Caching.IsVersionCached(url, version)) return;
            if (!Directory.Exists(source)) { error = "Bundle not found: " + url; return; }
            files = Directory.GetFiles(source);
            Directory.CreateDirectory(cacheFolder);
        }

        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url, version); }

        public bool isDone
        {
            get
            {
                if (error != null || assetBundle != null) return true;
                if (!started) { started = true; return false; }
                if (copied < files.Length)
                {
                    File.Copy(files[copied], Path.Combine(cacheFolder, Path.GetFileName(files[copied])), true);
                    copied++;
                    return false;
                }
                File.WriteAllText(Path.Combine(cacheFolder, ".complete"), string.Empty);
                assetBundle = new AssetBundle(cacheFolder);
                return true;
            }
        }

        public float progress { get { return assetBundle != null || error != null ? 1f : files.Length == 0 ? 0f : (float)copied / files.Length; } }

        /// <summary>
        /// The body is empty, whereas Unity's Dispose aborts the request and frees its data.
        /// </summary>
        public void Dispose() { }
    }
}
