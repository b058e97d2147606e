/*
 * Checks the core helpers one at a time: save storage, the track list against owned packs, curve
 * math and triangulation, random helpers, global events, clearing NGUI children, the store assets
 * and event handler, and bundle download with caching. Many of these act on static state (the data
 * folder, the store inventory, Screen size, TrackList), so each test that changes it puts it back
 * in a finally block. The DLC test runs a whole scene twice on one data folder, so the second
 * start finds what the first cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Soomla.Store;
using UnityEngine;
using Xunit;
using Core;
using Object = UnityEngine.Object;

public class CoreTests
{
    [Fact] // 30
    public void StorageRoundTripsTheStateAndFailsToNullOrDefault()
    {
        string old = Application.persistentDataPath;
        // A fresh temp folder gives an empty PlayerPrefs, because the stub reloads its dictionary
        // when the file path changes, so LoadState must return null before anything is saved.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "c-" + Guid.NewGuid().ToString("N"));
        try
        {
            Assert.Null(GameStateStorage.LoadState());
            var state = new GameState { bubbleState = new BubbleState(2, 1234567890123), bubbleGameRecord = 150, bubbleGameBestLevel = 4 };
            state.topTable.Add(new BubbleRecord("Ann", 150));
            GameStateStorage.SaveState(state);
            var got = GameStateStorage.LoadState();
            Assert.Equal((2, 1234567890123L, 150, 4, "Ann", 150), (got.bubbleState.Attempts, got.bubbleState.LastActivation,
                got.bubbleGameRecord, got.bubbleGameBestLevel, got.topTable.Single().name, got.topTable[0].points));
            // Saves truncated JSON under the key LoadState reads, which must then give null
            // instead of throwing.
            PlayerPrefs.SetString("GameState", "{\"topTable\":");
            Assert.Null(GameStateStorage.LoadState());

            var reader = new GameStateStorage();
            // Reads a resource file whose list holds two entries; a missing resource name and a
            // missing DLC name must both give null.
            Assert.Equal(2, reader.readFileFromResource<ClipsStates>("Audio/Hello/template").Data.Count);
            Assert.Null(reader.readFileFromResource<ClipsStates>("Audio/Hello/none"));
            Assert.Null(reader.readFileFromDLC<ClipsStates>("NoSuchTrackText"));
        }
        finally
        {
            // Deletes the temp folder and restores the path, so later tests use the default data
            // folder again.
            if (Directory.Exists(Application.persistentDataPath)) Directory.Delete(Application.persistentDataPath, true);
            Application.persistentDataPath = old;
        }
    }

    [Fact] // 31
    public void TrackNumbersFollowTheOwnedPacks()
    {
        SoomlaStore.Initialize(new PurchasePackAssets());
        // Re-runs TrackList.Init each time, because the list is only built there, then renders
        // each entry as number and name in key order, e.g. "1Track01,2Track02,3Track03".
        Func<string> tracks = () => { TrackList.Init(); return string.Join(",", TrackList.GetTracks().OrderBy(t => t.Key).Select(t => t.Key + t.Value)); };
        try
        {
            Assert.Equal("1Track01,2Track02,3Track03", tracks());
            StoreInventory.GiveItem("songsPack2", 1);
            // Owning songsPack2 adds its tracks right after the three base ones, numbered 4 to 6.
            Assert.Equal("1Track01,2Track02,3Track03,4Track08,5Track09,6Track010", tracks());
            StoreInventory.GiveItem("songsAllPack", 1);
            // With the all-songs pack the numbers are given out again in sequence, so Track08
            // moves from 4 to 7, and 10 sorts after 9 because the keys compare as numbers.
            Assert.EndsWith("6Track06,7Track08,8Track09,9Track010,10Track011,11Track012,12Track013", tracks());
        }
        finally
        {
            // Takes back both packs and rebuilds the list, so other tests start with the three
            // base tracks.
            StoreInventory.TakeItem("songsPack2", 1);
            StoreInventory.TakeItem("songsAllPack", 1);
            TrackList.Init();
        }
    }

    [Fact] // 32
    public void BezierMirrorAndTriangulation()
    {
        // (1-t)²·p0 + 2(1-t)t·p1 + t²·p2 with t = 0.5 gives 0.25·0 + 0.5·10 + 0.25·0 = 5.
        Assert.Equal(5f, CurveMath.QuadraticBezier(0, 10, 0, 0.5f));
        Vector3 a = Vector3.zero, b = new Vector3(4, 0, 2);
        // 0.5·(2,4,6) + 0.25·(4,0,2) = (1,2,3) + (1,0,0.5) = (2,2,3.5).
        Assert.Equal(new Vector3(2, 2, 3.5f), CurveMath.QuadraticBezier(a, new Vector3(2, 4, 6), b, 0.5f));
        // Mirror reflects the third point across the line through the first two: (0,1) across the
        // x-axis gives (0,-1), and below (3,0) across y = x gives (0,3).
        Assert.Equal(new Vector3(0, -1, 0), CurveMath.Mirror(a, new Vector3(1, 0, 0), new Vector3(0, 1, 0)));
        Assert.Equal(new Vector3(0, 3, 0), CurveMath.Mirror(new Vector3(1, 1, 0), new Vector3(2, 2, 0), new Vector3(3, 0, 0)));

        // Two points make no polygon, so no triangles.
        Assert.Empty(Triangulator.Triangulate(new List<Vector3> { a, b }));
        Assert.Equal(1f, Covered(new List<Vector3> { new Vector3(0, 0), new Vector3(1, 0), new Vector3(1, 1), new Vector3(0, 1) }));
        // The shoelace area of this pentagon, with a reflex corner at (2,1), is 10. Reversing the
        // list checks that the triangulator copes with either winding.
        var concave = new List<Vector3> { new Vector3(0, 0), new Vector3(4, 0), new Vector3(4, 4), new Vector3(2, 1), new Vector3(0, 4) };
        Assert.Equal(10f, Covered(concave));
        concave.Reverse();
        Assert.Equal(10f, Covered(concave));
    }

    // n-2 clockwise triangles (Unity's front faces); the area covered.
    private static float Covered(List<Vector3> p)
    {
        var t = Triangulator.Triangulate(p);
        Assert.Equal(3 * (p.Count - 2), t.Length);
        float sum = 0;
        for (int i = 0; i < t.Length; i += 3)
        {
            Vector3 a = p[t[i]], b = p[t[i + 1]], c = p[t[i + 2]];
            // This is the z of the cross product, positive for counterclockwise triangles, so
            // negating the sum counts clockwise triangles as positive area.
            sum += (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
        }
        return -sum / 2;
    }

    [Fact] // 33
    public void RandomSignDirectionAndCameraWorldSize()
    {
        var signs = Enumerable.Range(0, 20000).Select(_ => RandomUtils.RandomSign()).ToList();
        Assert.Equal(20000, signs.Count(s => s == 1 || s == -1));
        // For 20000 fair draws the standard deviation of the +1 count is about 71, so 10000 ± 600
        // is a margin of about eight and a half deviations.
        Assert.InRange(signs.Count(s => s == 1), 9400, 10600);
        // 300 draws must produce every one of -1, 0 and 1 and nothing else.
        Assert.Equal(new[] { -1, 0, 1 }, Enumerable.Range(0, 300).Select(_ => RandomUtils.RandomDirection()).Distinct().OrderBy(d => d));

        int width = Screen.width, height = Screen.height;
        var camera = new GameObject("camera").AddComponent<Camera>();
        try
        {
            Screen.width = 1920;
            Screen.height = 1080;
            camera.orthographicSize = 3;
            // The height is 2 × orthographicSize = 6, and the width is 6 × 1920/1080 ≈ 10.667.
            var size = RandomUtils.GetCameraWorldSize(camera);
            Assert.Equal(6f, size.y);
            Assert.Equal(10.667f, size.x, 3);
        }
        finally
        {
            Screen.width = width;
            Screen.height = height;
            Object.Destroy(camera.gameObject);
        }
    }

    [Fact] // 34
    public void GlobalEventsRunTheirHandlersInOrderUntilRemoved()
    {
        var calls = new List<string>();
        Action a1 = () => calls.Add("a1"), a2 = () => calls.Add("a2"), b = () => calls.Add("b");
        GameGlobals.EventA += a1;
        GameGlobals.EventA += a2;
        GameGlobals.EventB += b;
        // Traces a1, a2; then a2 alone once a1 is gone; then b. The last two raises have no
        // handlers, add nothing and must not throw.
        GameGlobals.RaiseEventA();
        GameGlobals.EventA -= a1;
        GameGlobals.RaiseEventA();
        GameGlobals.RaiseEventB();
        GameGlobals.EventA -= a2;
        GameGlobals.EventB -= b;
        GameGlobals.RaiseEventA();
        GameGlobals.RaiseEventB();
        Assert.Equal("a1 a2 a2 b", string.Join(" ", calls));
    }

    [Fact] // 35
    public void ClearChildsDetachesAtOnceAndDestroysAtTheFrameEnd()
    {
        StandInPlayer.Reset();
        var grid = new GameObject("grid").AddComponent<UIGrid>();
        var rows = Enumerable.Range(0, 3).Select(i => new GameObject("row" + i)).ToList();
        rows.ForEach(r => r.transform.SetParent(grid.transform));
        // Children are detached at once, so childCount is 0, but the objects still compare as
        // alive until the frame ends and destroys them.
        NGUExtTools.ClearChilds(grid);
        Assert.Equal(0, grid.transform.childCount);
        Assert.All(rows, r => Assert.True(r != null));
        StandInPlayer.RunFrame();
        Assert.All(rows, r => Assert.True(r == null));
        Object.Destroy(grid.gameObject);
    }

    [Fact] // 37
    public void StoreAssetsHoldTheFiveGoodsAndTheHandlerTakesEveryStoreEvent()
    {
        // The five goods are expected in exactly this order.
        Assert.Equal(new[] { "songsPack1", "songsPack2", "songsPack3", "songsAllPack", "gameBubble" }, new PurchasePackAssets().GetGoods().Select(g => g.ItemId));

        var handler = new PurchaseEventHandler();
        foreach (var field in typeof(StoreEvents).GetFields())
        {
            // SingleOrDefault throws if the handler is subscribed twice, so each event must hold
            // exactly one of its delegates.
            var mine = ((Delegate)field.GetValue(null))?.GetInvocationList().SingleOrDefault(d => d.Target == handler);
            Assert.True(mine != null, field.Name);
            // Calls the handler with default arguments, zero for value types and null otherwise,
            // only to show that it runs without throwing.
            mine.DynamicInvoke(mine.Method.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
            // Unsubscribes it so that this instance does not stay on the static events for later
            // tests.
            field.SetValue(null, Delegate.Remove((Delegate)field.GetValue(null), mine));
        }
    }

    // Sees the download menu each frame, before Close removes it at the frame's end.
    private class Probe : MonoBehaviour
    {
        public static DownloadMenu Menu;
        public static readonly List<string> Status = new();

        void Update()
        {
            var menu = Scene.Find<DownloadMenu>();
            // Keeps the first menu it sees, with ??=, and records the status label on every frame
            // while the menu exists.
            if (menu != null) { Menu ??= menu; Status.Add(menu.labelDownloadStatus.text); }
        }
    }

    private static DownloadMenu StartWatched(Scene scene)
    {
        // Builds a scene on the same data folder each time, so a second call starts with the
        // bundles the first one cached.
        Host.BuildScene(scene.Data);
        Probe.Menu = null;
        Probe.Status.Clear();
        new GameObject("probe").AddComponent<Probe>();
        scene.WaitFor(() => Scene.Find<PlayerMenu>() != null);
        Assert.Null(Scene.Find<DownloadMenu>());
        // By the time the player menu shows, the download menu is already gone, so only the probe
        // still holds it; this is null if the probe never saw it.
        return Probe.Menu;
    }

    [Fact] // DLC loader
    public void BundlesDownloadOnceWithProgressThenLoadFromTheCache()
    {
        using (var scene = new Scene(start: false))
        {
            var menu = StartWatched(scene);
            Assert.True(menu.downloadingContainer.activeSelf);
            Assert.False(menu.loadingContainer.activeSelf);
            // The first frame already shows bundle 1 of 4, and the count reaches 4/4.
            Assert.Equal("Downloading 1/4", Probe.Status[0]);
            Assert.Contains("Downloading 4/4", Probe.Status);
            Assert.NotNull(DLCManager.GetData<AudioClip>("TrackEn01"));
            Assert.NotNull(DLCManager.GetData<AudioClip>("TrackEn013"));
            Assert.Null(DLCManager.GetData<AudioClip>("TrackEn99"));

            menu = StartWatched(scene);
            // The second start finds every bundle cached, so it shows the loading view and leaves
            // the status label empty on every frame.
            Assert.False(menu.downloadingContainer.activeSelf);
            Assert.True(menu.loadingContainer.activeSelf);
            Assert.All(Probe.Status, s => Assert.Equal(string.Empty, s));
        }
    }
}
