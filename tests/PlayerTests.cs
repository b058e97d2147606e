/*
 * Tests the player menu by tapping its buttons as a user would, through the Scene helper. Each
 * test starts from Quiet, a built scene whose opening hello clip has stopped, so the cat's event
 * state begins clear. B plus a button name forms the tap command, and the small static helpers
 * read the player, the cat, the background music time, the clip of a named audio source and both
 * lyric lines. Checks compare "show" text, label text, slider values, clip names and playing
 * state. Song 1 is about 4 s long: seeking to 0.25 lands on 1 s and 0.5 on 2 s.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Soomla.Store;
using UnityEngine;
using Xunit;
using Core;
using E = Core.CatEventAudio.CatEvent;

/// <summary>The player (jobs 8 to 16), driven by the host's taps as a player would.</summary>
public class PlayerTests
{
    /// <summary>
    /// For example, B + "Play" gives "tap PlayerMenu.OnBtnClickPlay".
    /// </summary>
    const string B = "tap PlayerMenu.OnBtnClick";
    static PlayerMenu P { get { return Scene.Find<PlayerMenu>(); } }
    static CatEventAudio Cat { get { return CatEventAudio.Instance(); } }
    static float T { get { return SoundManager.GetBackgroundMusicTime(); } }
    /// <summary>
    /// Finds a child AudioSource of SoundManager by object name; the null-conditional yields null
    /// when that source has no clip.
    /// </summary>
    static string Clip(string source) { return SoundManager.instance.transform.Find(source).GetComponent<AudioSource>().clip?.name; }
    /// <summary>
    /// Both lyric lines joined with "|", so "|" alone means both are empty.
    /// </summary>
    static string Lyrics { get { return P.labelText1.text + "|" + P.labelText2.text; } }

    // a started scene whose hello clip is over
    static Scene Quiet()
    {
        var scene = new Scene();
        scene.WaitFor(() => Cat.CurrentState == CatEventAudio.PlayState.Stopped);
        return scene;
    }

    /// <summary>
    /// Presses the slider, sets its value as a fraction of the song, and releases it, which is the
    /// order the player reacts to.
    /// </summary>
    static void Seek(Scene scene, double value)
    {
        scene.Run("tap ObjectState.OnPress true", "tap UISlider.set_value " + value, "tap ObjectState.OnPress false");
    }

    [Fact] // job 8
    public void PlayShowsTheSongPauseKeepsItAndTheEndResetsIt()
    {
        using (var scene = Quiet())
        {
            string shown = scene.Run(B + "Play", "wait 1.35", "show");
            foreach (var part in new[] { "titleLabel: Song 1", "labelCount: 1/3", "timeLabel: 0:01", "[btnPause]",
                "labelText1: [FF6A00]La la[FFFFFF]", "labelText2: [FF6A00]sing along[FFFFFF]" }) Assert.Contains(part, shown);
            // 1.35 s into a song of about 4 s gives a slider value of about 0.34.
            Assert.InRange(P.musicSlider.value, 0.33f, 0.4f);
            Assert.True(World3D.Instance.catModel.GetComponent<Animation>()["sing1"].enabled);
            // The second Play pauses: the lyrics clear, and the time stays near 1.35 s.
            shown = scene.Run(B + "Play", "wait 0.3", "show");
            Assert.Contains("[btnPlay]", shown);
            Assert.Equal("|", Lyrics);
            Assert.InRange(T, 1.35f, 1.5f);
            scene.Run(B + "Play");
            // 0.95 of about 4 s is 3.8 s, late enough to switch the cat to "sing2" and let the
            // song end soon after.
            Seek(scene, 0.95);
            Assert.True(World3D.Instance.catModel.GetComponent<Animation>()["sing2"].enabled);
            scene.WaitFor(() => !SoundManager.IsMusicSourcePlaying());
            shown = scene.Run("wait 0.1", "show");
            Assert.Contains("timeLabel: 0:00", shown);
            Assert.Contains("[btnPlay]", shown);
            Assert.Equal(0f, P.musicSlider.value);
            // Cleared lyric data must not stop the track from playing.
            GameGlobals.clipsStates.Data.Clear(); // as a track with no lyric file leaves it: it plays, with no error
            scene.Run(B + "Play", "wait 0.3");
            Assert.InRange(T, 0.3f, 0.5f);
        }
    }

    [Fact] // the sung part of each line is coloured, the first line too, split where the line breaks
    public void LyricsColourTheSungPart()
    {
        using (var scene = Quiet())
        {
            scene.Run(B + "Play");
            Seek(scene, 0.025); // 0.1 s: before the first line
            Assert.Equal("|", Lyrics);
            Assert.False(P.uiKaraokeBg.gameObject.activeSelf);
            Seek(scene, 0.075); // 0.3 s
            Assert.Equal("[FF6A00]La[FFFFFF] la|sing along", Lyrics);
            Assert.True(P.uiKaraokeBg.gameObject.activeSelf);
            Seek(scene, 0.405); // 1.62 s: within a word
            Assert.Equal("[FF6A00]Bub[FFFFFF]bles rise|up high", Lyrics);
            Seek(scene, 0.5); // 2.0 s: the whole first row
            // Once the first row is fully sung, the second row carries an empty coloured span.
            Assert.Equal("[FF6A00]Bubbles rise[FFFFFF]|[FF6A00][FFFFFF]up high", Lyrics);
            Seek(scene, 0.57); // 2.28 s: into the second row
            Assert.Equal("[FF6A00]Bubbles rise[FFFFFF]|[FF6A00]up[FFFFFF] high", Lyrics);
        }
    }

    [Fact] // job 9
    public void NextAndPreviousChangeTheTrack()
    {
        using (var scene = Quiet())
        {
            string shown = scene.Run(B + "Play", B + "PlayNext", "wait 0.5", "show");
            Assert.Contains("titleLabel: Song 2", shown);
            Assert.Contains("labelCount: 2/3", shown);
            Assert.Contains("labelText1: [FF6A00]Little cat[FFFFFF]", shown);
            Assert.Equal("TrackEn02", Clip("musicSource"));
            // The previous tap comes within the first second of song 3, so it steps back to song
            // 2, not to the start of song 3.
            shown = scene.Run(B + "PlayNext", "wait 0.3", B + "PlayPrevious", "show");
            Assert.Contains("labelCount: 2/3", shown);
            Assert.True(SoundManager.IsMusicSourcePlaying());
        }
    }

    [Fact] // next after the last goes to 1; previous restarts after the first second, else steps back, from 1 to 1
    public void TracksWrapAndPreviousRestarts()
    {
        using (var scene = Quiet())
        {
            // Seeking song 2 to 0.5 puts it at 2 s, past the first second, so Previous restarts it
            // from 0.
            scene.Run(B + "PlayNext", B + "Play");
            Seek(scene, 0.5);
            scene.Run(B + "PlayPrevious");
            Assert.Equal("2/3", P.labelCount.text);
            Assert.InRange(T, 0f, 0.2f);
            Assert.True(SoundManager.IsMusicSourcePlaying());
            scene.Run(B + "PlayPrevious");
            Assert.Equal("1/3", P.labelCount.text);
            scene.Run(B + "PlayPrevious");
            Assert.Equal("1/3", P.labelCount.text);
            Assert.Equal("TrackEn01", Clip("musicSource"));
            // From song 1, three taps on Next go 2, 3, then wrap to 1.
            scene.Run(B + "PlayNext", B + "PlayNext", B + "PlayNext");
            Assert.Equal("1/3", P.labelCount.text);
            Assert.Equal("TrackEn01", Clip("musicSource"));
        }
    }

    [Fact] // job 10
    public void TheSliderSeeks()
    {
        using (var scene = Quiet())
        {
            // While the thumb is held, the time follows it to 2 s and the lyrics are blank.
            string shown = scene.Run(B + "Play", "wait 0.5", "tap ObjectState.OnPress true", "tap UISlider.set_value 0.5", "wait 0.3", "show");
            Assert.InRange(T, 2f, 2.1f); // held: the song follows the thumb
            Assert.Contains("timeLabel: 0:02", shown);
            Assert.Equal("|", Lyrics);
            scene.Run("tap ObjectState.OnPress false", "wait 0.3");
            // After release, play continues from 2 s, so 0.3 s later the time reads 2.25 to 2.5.
            Assert.InRange(T, 2.25f, 2.5f);
            // Play pauses first, so the seek sets the time to exactly 1 s and nothing moves it on.
            scene.Run(B + "Play");
            Seek(scene, 0.25);
            Assert.Equal(1f, T);
            Assert.Equal(0.25f, P.musicSlider.value);
        }
    }

    [Fact] // job 11
    public void RecordOverTheInstrumentalThenPlayItBack()
    {
        using (var scene = Quiet())
        {
            // Recording switches the song to its instrumental track; stopping the recording brings
            // back the sung track.
            string shown = scene.Run(B + "RecordVoice", B + "Play", "show");
            Assert.Contains("[btnMicOn]", shown);
            Assert.Equal("TrackInstrumentalEn01", Clip("musicSource"));
            Assert.True(VoiceRecorder.Instance().IsRecording);
            shown = scene.Run("wait 1", B + "RecordVoice", B + "Play", "show");
            Assert.Contains("[btnMicOff]", shown);
            Assert.Equal("TrackEn01", Clip("musicSource"));
            Assert.InRange(VoiceRecorder.Instance().RecordedClip.length, 0.95f, 1.3f);
            Assert.True(P.btnSpeaker.activeSelf);
            shown = scene.Run(B + "PlayVoice", "show");
            Assert.Contains("[btnSpeakerOn]", shown);
            Assert.Equal("RecordedSound", Clip("voiceSource"));
            scene.WaitFor(() => P.btnSpeakerIcon.spriteName == "btnSpeakerOff");
            Assert.False(SoundManager.IsVoiceSourcePlaying());
        }
    }

    [Fact] // the speaker stops a playing recording; playing the song or recording again stops it too
    public void PlaybackStopsOnSpeakerSongOrRecord()
    {
        using (var scene = Quiet())
        {
            scene.Run(B + "RecordVoice", "wait 0.5", B + "RecordVoice");
            Assert.NotNull(VoiceRecorder.Instance().RecordedClip);
            // A second PlayVoice stops the playback that the first one started.
            scene.Run(B + "PlayVoice", B + "PlayVoice");
            Assert.False(SoundManager.IsVoiceSourcePlaying());
            Assert.Equal("btnSpeakerOff", P.btnSpeakerIcon.spriteName);
            // Playing the song stops the recording's playback and hides the speaker button.
            scene.Run(B + "PlayVoice", B + "Play");
            Assert.False(SoundManager.IsVoiceSourcePlaying());
            Assert.False(P.btnSpeaker.activeSelf);
            Assert.Equal("btnSpeakerOff", P.btnSpeakerIcon.spriteName);
            // Play pauses the song, and starting a new recording stops playback; the last tap ends
            // that recording.
            scene.Run(B + "Play", B + "PlayVoice", B + "RecordVoice");
            Assert.False(SoundManager.IsVoiceSourcePlaying());
            Assert.True(VoiceRecorder.Instance().IsRecording);
            scene.Run(B + "RecordVoice");
        }
    }

    [Fact] // job 12
    public void ToastPlaysTheToastClip()
    {
        using (var scene = Quiet())
        {
            // A paw tap comes first, then Toast sets the Toasts event with a clip whose name
            // starts with "toast".
            scene.Run("tap World3D.OnBtnClickRightPaw", B + "Toast");
            Assert.Equal(E.Toasts, Cat.CurrentEventState);
            Assert.StartsWith("toast", Clip("catEventSource"));
            scene.WaitFor(() => Cat.CurrentEventState == E.None);
        }
    }

    [Fact] // job 13
    public void TouchingTheCat()
    {
        using (var scene = Quiet())
        {
            foreach (var (part, expected) in new[] { ("RightPaw", E.Paw), ("Tail", E.Laugh),
                ("LeftLeg", E.Laugh), ("RightLeg", E.Laugh), ("Stomach", E.PlayWithCatBody) })
            {
                scene.Run("tap World3D.OnBtnClick" + part);
                Assert.Equal(expected, Cat.CurrentEventState);
            }
            var seen = new HashSet<string>();
            // Three head taps always give clapHead; the fourth picks one of two clips at random,
            // and the UI blocks only for clapHead2, so the loop runs until both have been seen.
            while (seen.Count < 2)
            {
                for (int i = 0; i < 3; i++)
                {
                    scene.Run("tap World3D.OnBtnClickHead");
                    Assert.Equal("clapHead", Cat.CurrentClipEntry.Id);
                }
                scene.Run("tap World3D.OnBtnClickHead");
                seen.Add(Cat.CurrentClipEntry.Id);
                Assert.Equal(Cat.CurrentClipEntry.Id == "clapHead2", P.blockUI.activeSelf);
                scene.WaitFor(() => !P.blockUI.activeSelf);
            }
            Assert.Subset(new HashSet<string> { "clapHead2", "lica_ne_kasatjsja" }, seen);
            // 1.2 s after a left-paw tap, clapHead2 plays with the UI blocked until it ends.
            scene.Run("tap World3D.OnBtnClickLeftPaw", "wait 1.2");
            Assert.Equal("clapHead2", Cat.CurrentClipEntry.Id);
            Assert.True(P.blockUI.activeSelf);
            scene.WaitFor(() => !P.blockUI.activeSelf);
            Assert.Equal(E.None, Cat.CurrentEventState);
        }
    }

    [Fact] // job 14
    public void IdleEarClipWhileNothingPlays()
    {
        using (var scene = Quiet())
        {
            // The private next-action time is read and set by reflection; setting it to now makes
            // the idle action due.
            var next = typeof(PlayerMenu).GetField("NextActionDate", BindingFlags.NonPublic | BindingFlags.Instance);
            // While music plays nothing happens; after the second Play pauses the song, the ear
            // clip starts and the next time is set 19.5 to 59 s ahead.
            scene.Run(B + "Play");
            next.SetValue(P, DateTime.Now);
            scene.Run("wait 0.1");
            Assert.Equal(E.None, Cat.CurrentEventState);
            scene.Run(B + "Play");
            next.SetValue(P, DateTime.Now);
            scene.Run("wait 0.1");
            Assert.Equal(E.Idle, Cat.CurrentEventState);
            Assert.InRange(((DateTime)next.GetValue(P) - DateTime.Now).TotalSeconds, 19.5, 59);
            scene.WaitFor(() => Cat.CurrentEventState == E.None);
        }
    }

    [Fact] // job 15
    public void SongPacksMenu()
    {
        using (var scene = Quiet())
        {
            // The purchase taps log the preloader's creation but leave none behind, and the list
            // stays at 3 songs.
            scene.Run(B + "Purchase");
            var menu = Scene.Find<SongsPurchaseMenu>();
            Assert.True(menu.btnBuySongPack1.activeSelf && menu.btnBuySongAllPacks.activeSelf);
            scene.Run("tap SongsPurchaseMenu.OnBtnClickPurchasePack1", "tap SongsPurchaseMenu.OnBtnClickRestore");
            Assert.Contains("UIPreloaderScreen cteated!", scene.Log);
            Assert.Null(Scene.Find<PreloaderMenu>());
            Assert.Equal("1/3", P.labelCount.text);
            try
            {
                // Gives the item and raises the purchase event; afterward there are 6 songs, and
                // the finally block takes the item back so that later tests see the pack unowned.
                StoreInventory.GiveItem("songsPack1", 1);
                StoreEvents.OnMarketPurchase(PurchasePackAssets.SONGS_PACK1, "", null);
                scene.Run("wait 0.1");
                Assert.Contains("OnMarketPurchase!", scene.Log);
                Assert.Equal("checkBoxChecked", menu.checkBox1.spriteName);
                Assert.False(menu.btnBuySongPack1.activeSelf || menu.btnBuySongAllPacks.activeSelf);
                Assert.True(menu.btnBuySongPack2.activeSelf);
                Assert.Equal("1/6", P.labelCount.text);
                // From 1/6, three Next taps reach song 4 and its track.
                scene.Run("tap SongsPurchaseMenu.OnBtnClickClose", B + "PlayNext", B + "PlayNext", B + "PlayNext");
                Assert.Null(Scene.Find<SongsPurchaseMenu>());
                Assert.Equal("4/6", P.labelCount.text);
                Assert.Equal("TrackEn04", Clip("musicSource"));
            }
            finally { StoreInventory.TakeItem("songsPack1", 1); }
        }
    }

    [Fact] // job 16
    public void BubblesStopsEverythingAndSwitches()
    {
        using (var scene = Quiet())
        {
            var player = P;
            // Bubbles while recording and playing hides the player, opens the mini game, stops
            // both, and resets the mic and play icons.
            scene.Run(B + "RecordVoice", B + "Play", "wait 0.3", B + "Bubbles");
            Assert.False(player.gameObject.activeSelf);
            Assert.NotNull(Scene.Find<MiniGameMenu>());
            Assert.False(SoundManager.IsMusicSourcePlaying() || VoiceRecorder.Instance().IsRecording);
            Assert.Equal("btnMicOff|btnPlay", player.btnMicrophoneIcon.spriteName + "|" + player.playButtonIcon.spriteName);
            // Back in the player, the recording plays, and Bubbles stops that too and resets the
            // speaker icon.
            scene.Run("tap MiniGameLevelMenu.OnBtnClickClose", "tap MiniGameMenu.OnBtnClickBack", B + "PlayVoice");
            Assert.True(SoundManager.IsVoiceSourcePlaying());
            scene.Run(B + "Bubbles");
            Assert.False(SoundManager.IsVoiceSourcePlaying());
            Assert.Equal("btnSpeakerOff", player.btnSpeakerIcon.spriteName);
        }
    }
}
