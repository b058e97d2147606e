/*
 * Runs the main screen through the Scene harness, which takes text commands (tap, wait, show,
 * pause, key) and collects output in scene.Log. Tests cover startup loading, the music toggle, the
 * info screen, ad timing, store events and saving on pause or quit. Static store and track state
 * is put back in finally blocks, because it outlives each scene.
 */
using System;
using System.Linq;
using Soomla.Store;
using UnityEngine;
using Xunit;
using Core;

public class MainScreenTests
{
    /// <summary>
    /// Splitting on the marker gives one more piece than there are matches, e.g. a log with two ads
    /// splits into three.
    /// </summary>
    private static int Ads(Scene scene) { return scene.Log.Split("Advertisement.Show").Length - 1; }

    [Fact]
    public void StartLoadsTheSaveStoreTracksAndBundlesThenShowsThePlayer()
    {
        bool storeReady = false;
        Action ready = () => storeReady = true;
        // Subscribes before the scene starts, so the flag shows that startup itself initialized
        // the store.
        StoreEvents.OnSoomlaStoreInitialized += ready;
        try
        {
            // Empties the list, so the three tracks counted later must come from startup.
            TrackList.GetTracks().Clear();
            using (var scene = new Scene(false))
            {
                // The scene is created unstarted, so a save written into its data folder is there
                // when Start loads it.
                Application.persistentDataPath = scene.Data;
                GameStateStorage.SaveState(new GameState { bubbleGameRecord = 42 });
                scene.Start();
                Assert.Equal(42, GameGlobals.gameState.bubbleGameRecord);
                Assert.True(storeReady);
                Assert.Equal(3, TrackList.GetTracks().Count);
                string url = Scene.Find<GameLoader>().dlcBaseUrl;
                // Each bundle must be cached under the base URL plus its name, at the manager's
                // VERSION.
                Assert.All(DLCManager.BUNDLES, b => Assert.True(Caching.IsVersionCached(url + b, DLCManager.VERSION)));
                string shown = scene.Run("show");
                Assert.Contains("PlayerMenu/titleLabel: Song 1", shown);
                Assert.Contains("PlayerMenu/labelCount: 1/3", shown);
            }
        }
        finally { StoreEvents.OnSoomlaStoreInitialized -= ready; }
    }

    [Fact]
    public void MusicButtonTogglesTheBackgroundAndRemembersIt()
    {
        using (var scene = new Scene())
        {
            // The btnMusicOn icon is shown while the background music is silent, and tapping
            // switches both the icon and playback.
            Assert.Contains("btnBackgroundMuiscIcon: [btnMusicOn]", scene.Run("wait 0.2", "show"));
            Assert.False(SoundManager.IsSoundSourcePlaying());
            Assert.Contains("[btnMusicOff]", scene.Run("tap UIMainScreen.OnBtnClickBackgroundMusic", "wait 0.2", "show"));
            Assert.True(SoundManager.IsSoundSourcePlaying());
            // The choice is stored in PlayerPrefs as 1 for on and 0 for off.
            Assert.Equal(1, PlayerPrefs.GetInt("SoundsEnabled"));
            Assert.Contains("[btnMusicOn]", scene.Run("tap UIMainScreen.OnBtnClickBackgroundMusic", "wait 0.2", "show"));
            Assert.False(SoundManager.IsSoundSourcePlaying());
            Assert.Equal(0, PlayerPrefs.GetInt("SoundsEnabled"));
        }
    }

    [Fact]
    public void InfoScreenOpensAndCloses()
    {
        using (var scene = new Scene())
        {
            scene.Run("tap UIMainScreen.OnBtnClickInfo");
            Assert.NotNull(Scene.Find<InfoMenu>());
            scene.Run("tap InfoMenu.OnBtnClickClose");
            Assert.Null(Scene.Find<InfoMenu>());
        }
    }

    [Fact]
    public void AdsComeAfter30sAnd300sMoreButNotOnceSomethingIsBought()
    {
        using (var scene = new Scene())
        {
            // At scale 1000, game time runs a thousand times faster than real time. The ranges are
            // wide because a single frame can cover several game seconds.
            Time.timeScale = 1000;
            scene.WaitFor(() => Ads(scene) == 1);
            float first = Time.time;
            Assert.InRange(first, 30, 150);
            scene.WaitFor(() => Ads(scene) == 2);
            Assert.InRange(Time.time - first, 300, 450);
            // Two ads are expected in this span, and no third one by 700 game seconds after the
            // first.
            scene.WaitFor(() => Time.time > first + 700);
            Assert.Equal(2, Ads(scene));
        }
        // Owning any pack must stop ads, so none show even after 400 game seconds.
        StoreInventory.GiveItem("songsPack2", 1);
        try
        {
            using (var scene = new Scene())
            {
                Time.timeScale = 1000;
                scene.WaitFor(() => Time.time > 400);
                Assert.Equal(0, Ads(scene));
            }
        }
        finally { StoreInventory.TakeItem("songsPack2", 1); }
    }

    [Fact]
    public void StoreEventsRefreshTheMainScreenAndHideThePreloader()
    {
        using (var scene = new Scene())
        {
            scene.Start(); // a new scene: the screen of the one before lets go of the store's events
            foreach (var f in typeof(StoreEvents).GetFields())
                Assert.DoesNotContain(((Delegate)f.GetValue(null))?.GetInvocationList() ?? new Delegate[0], d => d.Target is UnityEngine.Object o && o == null);
            var pack = PurchasePackAssets.SONGS_ALL_PACKS;
            var button = Scene.Find<UIMainScreen>().btnPurchase;
            StoreEvents.OnGoodBalanceChanged = null; // so that only the events under test refresh the track list
            Action<Action> hides = raise =>
            {
                // Shows the preloader, raises one store event, runs one frame and expects the
                // event to have hidden it.
                PreloaderMenu.Show();
                raise();
                scene.Run("wait 0");
                Assert.Null(Scene.Find<PreloaderMenu>());
            };
            try
            {
                StoreInventory.GiveItem(pack.ItemId, 1);
                // A purchase hides the buy button and lets TrackList hold all 12 tracks.
                hides(() => StoreEvents.OnMarketPurchase(pack, "", null));
                Assert.False(button.activeSelf);
                Assert.Equal(12, TrackList.GetTracks().Count);
                // A refund takes the item back, brings the button back and returns to 3 tracks.
                hides(() => StoreEvents.OnMarketRefund(pack));
                Assert.Equal(0, StoreInventory.GetItemBalance(pack.ItemId));
                Assert.True(button.activeSelf);
                Assert.Equal(3, TrackList.GetTracks().Count);
                StoreInventory.GiveItem(pack.ItemId, 1);
                hides(() => StoreEvents.OnRestoreTransactionsFinished(true));
                Assert.False(button.activeSelf);
                Assert.Equal(12, TrackList.GetTracks().Count);
                // Cancel, error and unsupported billing only need to hide the preloader.
                hides(() => StoreEvents.OnMarketPurchaseCancelled(pack));
                hides(() => StoreEvents.OnUnexpectedErrorInStore("failed"));
                hides(() => StoreEvents.OnBillingNotSupported());
            }
            finally { StoreInventory.TakeItem(pack.ItemId, 1); }
        }
    }

    [Fact]
    public void PauseAndQuitSaveWhatTheNextStartRestores()
    {
        using (var scene = new Scene())
        {
            foreach (var command in new[] { "pause", "key Escape" })
            {
                var state = GameGlobals.gameState;
                // The record is set to the command's length, 5 or 10, so each round can be told
                // apart after the restart.
                state.bubbleGameRecord = command.Length;
                state.bubbleGameBestLevel = 4;
                state.bubbleState = new BubbleState(2, 0);
                state.topTable.Add(new BubbleRecord("Ann", command.Length));
                scene.Run(command);
                scene.Start();
                state = GameGlobals.gameState;
                Assert.Equal(command.Length, state.bubbleGameRecord);
                Assert.Equal(4, state.bubbleGameBestLevel);
                Assert.Equal(2, state.bubbleState.Attempts);
                Assert.Equal(command.Length, state.topTable.Last().points);
            }
            // Escape ends in Application.Quit, which the stub only writes to the log.
            Assert.Contains("Application.Quit", scene.Log);
        }
    }
}
