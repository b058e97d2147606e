/*
 * Checks single parts of the scene (the warning and preloader menus, the UI root height, clouds,
 * particles, the 3D world, cat events and sound) through the Scene helper, one fresh scene per
 * test. Each scene sits in a using block, so disposal restores console output, deletes its data
 * folder and fails the test if anything logged "Error:". Parts are driven by "tap Type.Method
 * args" and "wait" commands, then read through Scene.Find or the text that "show" returns. Screen
 * size, GameGlobals flags and SoundManager events are process-wide statics, so tests that change
 * them put them back in finally blocks.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Core;

public class PartsTests
{
    [Fact]
    public void WarningShowsItsTextAndCloses()
    {
        using (var scene = new Scene())
        {
            // The tap passes "No connection" as the text, and "show" prints each label with its
            // full path, here labelText under /UI Root/WarningMenu.
            Assert.Contains("/UI Root/WarningMenu/labelText: No connection", scene.Run("tap WarningMenu.Show No connection", "show"));
            // After closing, "show" no longer names WarningMenu anywhere, so the menu object is
            // gone, not just hidden.
            Assert.DoesNotContain("WarningMenu", scene.Run("tap WarningMenu.OnBtnClickClose", "show"));
        }
    }

    [Fact]
    public void PreloaderShowsSpinsAndHides()
    {
        using (var scene = new Scene())
        {
            // Hide runs first, while no preloader exists; because Dispose fails on a logged error,
            // this also checks that hiding with nothing shown logs none.
            scene.Run("tap PreloaderMenu.Hide", "tap PreloaderMenu.Show");
            var spinner = Scene.Find<PreloaderMenu>().indicator.transform;
            // The preloader must be parented directly under the UIRoot transform.
            Assert.Same(Scene.Find<UIRoot>().transform, Scene.Find<PreloaderMenu>().transform.parent);
            float angle = spinner.eulerAngles.z;
            scene.Run("wait 0");
            // The spinner turns with negative z, so after a frame its angle is smaller than
            // before.
            Assert.True(spinner.eulerAngles.z < angle);
            // Hiding twice must be harmless; after it no PreloaderMenu object can be found.
            scene.Run("tap PreloaderMenu.Hide", "tap PreloaderMenu.Hide");
            Assert.Null(Scene.Find<PreloaderMenu>());
        }
    }

    [Fact]
    public void UiHeightFollowsTheScreenAspect()
    {
        try
        {
            // The size is set before the scene is built so that building reads it; the finally
            // block restores the 1080 by 1920 size the other tests expect.
            Screen.width = 768;
            Screen.height = 1024;
            using (new Scene())
            {
                var root = Scene.Find<UIRoot>();
                // Minimum and maximum are both 1333, so for a 768 by 1024 screen the height is
                // pinned to one value, not a range.
                Assert.Equal(1333, root.minimumHeight);
                Assert.Equal(1333, root.maximumHeight);
            }
        }
        finally { Screen.width = 1080; Screen.height = 1920; }
    }

    [Fact]
    public void SceneTurnsCloudsSortsParticlesFillsTheCameraAndMixesMouthClips()
    {
        using (var scene = new Scene())
        {
            var sky = Scene.Find<OnSkyEvent>();
            scene.Run("wait 0.2");
            Assert.True(sky.bigClouds.eulerAngles.y > 0);
            // After 0.2 s the small clouds have turned 2.5 times as far as the big ones, checked
            // to three decimals; the ratio holds only while neither angle has wrapped past 360.
            Assert.Equal(2.5f, sky.smallClouds.eulerAngles.y / sky.bigClouds.eulerAngles.y, 3);

            var prefab = (GameObject)Resources.Load("Prefabs/MiniGame/BubbleSplash");
            // The sorting values are set on the loaded prefab before it is copied, and the check
            // waits one frame, so the particle renderer must take 3 and 7 from the sprite
            // renderer.
            prefab.GetComponent<SpriteRenderer>().sortingLayerID = 3;
            prefab.GetComponent<SpriteRenderer>().sortingOrder = 7;
            var splash = (GameObject)UnityEngine.Object.Instantiate(prefab);
            scene.Run("wait 0");
            var particles = splash.GetComponent<ParticleSystemRenderer>();
            Assert.Equal(3, particles.sortingLayerID);
            Assert.Equal(7, particles.sortingOrder);

            var world = Scene.Find<World3D>();
            // With the default 1080 by 1920 screen the expected width is 10 × 1080 / 1920 = 5.625,
            // with height 10.
            Assert.Equal(new Vector3(10 * 1080 / 1920f, 10, 1), world.background.transform.localScale);
            var animation = world.catModel.GetComponent<Animation>();
            // Assert.Equal compares sequences, so "mout1mute" must mix exactly the bones in order
            // with the jaw last, while "default" mixes nothing.
            Assert.Equal(world.bones.Append(world.jaw), animation["mout1mute"].mixingTransforms);
            Assert.Empty(animation["default"].mixingTransforms);
        }
    }

    [Fact]
    public void CatEventsShowPartsAndSetThePushBubbleFlags()
    {
        using (var scene = new Scene())
        {
            var cat = Scene.Find<OnCatEvent>();
            var animation = cat.GetComponent<Animation>();
            // Visibility means the part's Renderer is enabled, not that its object is active.
            Func<Transform, bool> shown = part => part.GetComponent<Renderer>().enabled;
            try
            {
                scene.Run("tap OnCatEvent.ShowCup", "tap OnCatEvent.ShowBubbleDevices", "tap OnCatEvent.AllowPushBubble");
                Assert.True(shown(cat.cup) && shown(cat.bubbleBottle) && shown(cat.bubbleStick) && GameGlobals.pushBubbleAllowed);
                scene.Run("tap OnCatEvent.HideBubbleDevices", "tap OnCatEvent.DisallowPushBubble");
                Assert.False(shown(cat.bubbleBottle) || shown(cat.bubbleStick) || GameGlobals.pushBubbleAllowed);
                scene.Run("tap OnCatEvent.HideCup");
                Assert.False(shown(cat.cup));
                // OnDefault hides the cup that ShowCup just showed.
                scene.Run("tap OnCatEvent.ShowCup", "tap OnCatEvent.OnDefault");
                Assert.False(shown(cat.cup));

                // With the flag off, EndOfPushBubble leaves pushBubble playing; with it on,
                // hideBubbleBottle plays and "default" is queued after it.
                GameGlobals.hideBottleAfterPush = false;
                scene.Run("tap OnCatEvent.StartPushBubble", "tap OnCatEvent.EndOfPushBubble");
                Assert.True(animation.IsPlaying("pushBubble"));
                GameGlobals.hideBottleAfterPush = true;
                scene.Run("tap OnCatEvent.EndOfPushBubble");
                Assert.True(animation.IsPlaying("hideBubbleBottle"));
                Assert.Equal(new[] { "default" }, animation.queued);

                // Cleared first so that the tap is what sets the flag.
                GameGlobals.bubbleSplashForPipeDevice = false;
                scene.Run("tap OnCatEvent.AllowBubbleSplashForPipeDevice");
                Assert.True(GameGlobals.bubbleSplashForPipeDevice);
            }
            finally { GameGlobals.pushBubbleAllowed = GameGlobals.hideBottleAfterPush = GameGlobals.bubbleSplashForPipeDevice = false; }
        }
    }

    [Fact]
    public void SoundSettingsAreRememberedAndCallbacksFireOnceAtTheEnd()
    {
        // The counters are captured by the lambdas; the events are static, so the finally block
        // must unsubscribe them.
        int songEnds = 0, voiceEnds = 0;
        Action song = () => songEnds++, voice = () => voiceEnds++;
        SoundManager.OnPlayTime += song;
        SoundManager.OnVoiceComplete += voice;
        try
        {
            using (var scene = new Scene())
            {
                // with none in the scene, the first use makes a SoundManager, one with no background clip
                scene.WaitFor(() => CatEventAudio.Instance().CurrentState == CatEventAudio.PlayState.Stopped);
                StandInPlayer.Reset();
                SoundManager.EnableSounds(true);
                scene.Run("wait 0");
                // Start builds the scene again in the same data folder.
                scene.Start();
                // 800 samples at 8000 Hz is a 0.1 s clip, so each 0.3 s wait outlasts it.
                var clip = AudioClip.Create("short", 800, 1, 8000, false, false);
                SoundManager.SetBackgroundMusicClip(clip);
                SoundManager.PlayBackGroundMusic();
                SoundManager.PlayVoice(clip);
                scene.Run("wait 0.3");
                // Music paused and voice stopped right after starting must not fire the end
                // callbacks; each count stays at one.
                SoundManager.PlayBackGroundMusic();
                SoundManager.PauseBackgroundMusic();
                SoundManager.PlayVoice(clip);
                SoundManager.StopVoice();
                scene.Run("wait 0.3");
                Assert.Equal(1, songEnds);
                Assert.Equal(1, voiceEnds);

                Assert.True(SoundManager.IsMusicSourceEnabled());
                Assert.False(SoundManager.IsSoundSourceMuted() || SoundManager.IsMusicSourceMuted());
                // paw1 plays while sounds are enabled and unmuted and shows up in the log; tail1
                // plays after the sound source is muted and must not.
                SoundManager.PlaySoundOneShot("Audio/Paw/paw1");
                SoundManager.EnableSounds(true);
                SoundManager.MuteSoundSource(true);
                SoundManager.EnableMusic(false);
                SoundManager.MuteMusicSource(true);
                SoundManager.PlaySoundOneShot("Audio/Tail/tail1");
                // Rebuilding the scene keeps the enabled and muted settings made before it.
                scene.Start();
                Assert.True(SoundManager.IsSoundSourceEnabled() && SoundManager.IsSoundSourceMuted() && SoundManager.IsMusicSourceMuted());
                Assert.False(SoundManager.IsMusicSourceEnabled());
                Assert.Contains("PlayOneShot paw1", scene.Log);
                Assert.DoesNotContain("PlayOneShot tail1", scene.Log);
            }
        }
        finally { SoundManager.OnPlayTime -= song; SoundManager.OnVoiceComplete -= voice; }
    }

    [Fact]
    public void CatClipsPlayByIdOrAtRandomAndCallBackOnlyAtTheirEnd()
    {
        using (var scene = new Scene())
        {
            // Play takes the event, a clip id, whether to pick at random, and an optional callback
            // for the clip's end.
            var cat = CatEventAudio.Instance();
            var source = SoundManager.instance.catEventSource;
            var animation = World3D.Instance.catModel.GetComponent<Animation>();
            int stops = 0;
            // Clears whatever clip the scene start left playing.
            cat.StopInterrupt();
            // By id, the clip named "clapHead" is loaded at once, and its callback fires once it
            // stops.
            cat.Play(CatEventAudio.CatEvent.PlayWithCatHead, "clapHead", false, () => stops++);
            Assert.Equal("clapHead", source.clip.name);
            scene.WaitFor(() => cat.CurrentState == CatEventAudio.PlayState.Stopped);
            Assert.Equal(1, stops);

            // An empty id with the random flag picks one of the event's clips, here hello1 or
            // hello2.
            cat.Play(CatEventAudio.CatEvent.Hello, "", true, () => stops++);
            Assert.Contains(source.clip.name, new[] { "hello1", "hello2" });
            animation.CrossFade("pushBubble");
            // Interrupting during a pushBubble crossfade brings back "default" and "mout1mute" and
            // stops the source; the interrupted hello callback never fires, so the count stays at
            // one.
            cat.StopInterrupt();
            Assert.True(animation.IsPlaying("default") && animation.IsPlaying("mout1mute"));
            Assert.False(source.isPlaying);
            cat.Play(CatEventAudio.CatEvent.Paw, "", true);
            scene.WaitFor(() => cat.CurrentState == CatEventAudio.PlayState.Stopped);
            Assert.Equal(1, stops);

            // An unknown id and the None event both leave the cat stopped at once.
            cat.Play(CatEventAudio.CatEvent.PlayWithCatHead, "none", false);
            cat.Play(CatEventAudio.CatEvent.None, "", true);
            Assert.Equal(CatEventAudio.PlayState.Stopped, cat.CurrentState);
        }
    }
}
