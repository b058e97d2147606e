/*
 * Drives the karaoke player screen. It loads a track's vocal or instrumental clip and its timed
 * text data, plays and pauses it through SoundManager, and each frame syncs the slider, time
 * label, lyric labels and cat animations to the music position. SetData loads a track, and Play,
 * PlayNext, PlayPrevious and PlayKaraoke all work through it or through SoundManager's background
 * music source. The isRecordingVoice flag decides which clip SetData loads and how many animation
 * layers RunTextAnimation drives. Show connects World3D's body-part callbacks to handlers that
 * start CatEventAudio events, and disconnects them when the screen hides.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Core;

public class PlayerMenu : MonoBehaviour
{
    public UIMainScreen mainScreen;
    public MiniGameMenu miniGameMenu;
    public GameObject btnSpeaker;
    public GameObject btnBackgroundMusic;

    public UISprite btnSpeakerIcon;
    public UISprite btnMicrophoneIcon;

    public UILabel labelText1;
    public UILabel labelText2;
    public UIWidget uiKaraokeBlockBg;
    public UISprite uiKaraokeBg;

    public UILabel titleLabel;
    public UILabel labelCount;
    public UILabel timeLabel;

    public UISlider musicSlider;
    public ObjectState musicSliderState;
    public UISprite playButtonIcon;
    public GameObject roof;
	public GameObject blockUI;
	public GameObject thumb;

    /// <summary>
    /// Sprite names swapped onto playButtonIcon: the play sprite is set when music pauses or stops,
    /// and the pause sprite when it starts.
    /// </summary>
    private readonly String btnPlayIcon = "btnPlay";
    private readonly String btnPauseIcon = "btnPause";

    private AudioClip music;
    /// <summary>
    /// One-based track position, shown as "current/total"; PlayNext turns any value below 1 or
    /// above the track count into 1.
    /// </summary>
    private int currentTrack = 1;

    private string totalTimeLabel;
    private bool isRecordingVoice = false;

    /// <summary>
    /// Track id set by SetData; it builds the title's localization key and the clip names.
    /// </summary>
    private string currentTrackId = string.Empty;

    /// <summary>
    /// Head taps left before OnHead switches from the plain clap animation to a random choice; it
    /// is reset to 3 after each random choice.
    /// </summary>
    private int clapHeadCount = 3;
    /// <summary>
    /// Time when PlayIdleByTime may next try an idle event: 30 seconds after this component is
    /// created, and after that whatever UpdateNextActionDate sets.
    /// </summary>
    DateTime NextActionDate = DateTime.Now.AddSeconds(30.0);

	/// <summary>
	/// OnDestroy removes these same two SoundManager handlers. ClosePalm moves roof to its starting
	/// position at z 1000.
	/// </summary>
	void Awake()
	{
		SoundManager.OnPlayTime += OnMusicFinished;
		SoundManager.OnVoiceComplete += OnPlaybackFinished;
		musicSlider.onDragFinished = OnMusicSliderDraged; 
		blockUI.SetActive(false);
		btnSpeaker.SetActive(false);
		ClosePalm();
	}

	void Start()
	{
		// Loads track 1 before the first Update, which does nothing while music is null.
		SetData(currentTrack, TrackList.GetTracks()[currentTrack]);
		CatEventAudio.Instance().Play(CatEventAudio.CatEvent.Hello, string.Empty, true);
		Show(true);
	}

	void Update()
	{
		PlayIdleByTime();
		if (music == null) return;

		// Hides the lyric background while music is paused or the slider is held; GetText shows it
		// again when a line with text is displayed.
		if(!SoundManager.IsMusicSourcePlaying() || musicSliderState.isPressed) 
			SetKaraokeBgVisibility(false);
			
		// Sync runs one way at a time. When the slider is not pressed it follows the music as
		// position over clip length, so 45 s into a 180 s clip gives 0.25. When it is pressed, the
		// music seeks to the slider.
		if(musicSliderState.isPressed == false)
			musicSlider.value = SoundManager.GetBackgroundMusicTime() / music.length;
		else
			SoundManager.SetBackgroundMusicTime(musicSlider.value * music.length);

        // The lyric block shows only while music plays, and the background-music button only while
        // it does not.
        this.uiKaraokeBlockBg.gameObject.SetActive(SoundManager.IsMusicSourcePlaying());
        btnBackgroundMusic.SetActive(!SoundManager.IsMusicSourcePlaying());

		labelCount.text = String.Format("{0}/{1}", currentTrack, TrackList.GetTracks().Count);

        timeLabel.text = String.Format("{0}", FormatTime(SoundManager.GetBackgroundMusicTime()));

        // Scrubbing clears the lyrics and returns the cat to its default pose; normal playback
        // runs the timed lyrics and animations instead.
        if (SoundManager.IsMusicSourcePlaying() && musicSliderState.isPressed)
        {
            labelText1.text = labelText2.text = string.Empty;
            PlayDefaultAnimation();
        }
        else if (SoundManager.IsMusicSourcePlaying() && !musicSliderState.isPressed)
        {
            RunTextAnimation();
        }
	}

	void OnDestroy()
	{
		SoundManager.OnPlayTime -= OnMusicFinished;
		SoundManager.OnVoiceComplete -= OnPlaybackFinished;
	}

    /// <summary>
    /// Assigning with = replaces any handler already set on World3D, so only this menu responds
    /// while shown. Hiding removes only these handlers.
    /// </summary>
    public void Show(bool show)
    {
        this.gameObject.SetActive(show);
        this.SetKaraokeBgVisibility(false);

        if (show)
        {
            World3D.Instance.onRightPaw = OnRightPaw;
            World3D.Instance.onLefttPaw = OnLefttPaw;
            World3D.Instance.onLeftLeg = OnLeftLeg;
            World3D.Instance.onRightLeg = OnRightLeg;
            World3D.Instance.onTail = OnTail;
            World3D.Instance.onStomach = OnStomach;
            World3D.Instance.onHead = OnHead;
        }
        else
        {
            World3D.Instance.onRightPaw -= OnRightPaw;
            World3D.Instance.onLefttPaw -= OnLefttPaw;
            World3D.Instance.onLeftLeg -= OnLeftLeg;
            World3D.Instance.onRightLeg -= OnRightLeg;
            World3D.Instance.onTail -= OnTail;
            World3D.Instance.onStomach -= OnStomach;
            World3D.Instance.onHead -= OnHead;
        }
    }

	public void OnBtnClickPlay()
	{
		Debug.Log("OnBtnClickPlay");
		Play();
	}

	public void OnBtnClickPlayPrevious()
	{
		Debug.Log("OnBtnClickPlayPrevious");
		PlayPrevious();
	}
	
	/// <summary>
	/// Incrementing past the last track gives a value that PlayNext turns into 1.
	/// </summary>
	public void OnBtnClickPlayNext()
	{
		Debug.Log("OnBtnClickPlayNext");
		currentTrack++;
		PlayNext(currentTrack);
	}

    public void OnBtnClickTalk()
    {
        Debug.Log("OnBtnClickTalk");
    }

    public void OnBtnClickToast()
    {
        Debug.Log("OnBtnClickToast");
        CatEventAudio.Instance().StopInterrupt();
        CatEventAudio.Instance().Play(CatEventAudio.CatEvent.Toasts, string.Empty, true);
    }

	/// <summary>
	/// Before leaving for the mini-game it pauses music, ends recording and voice playback, and
	/// leaves the speaker button visible with its off icon. It then hides this menu, which
	/// disconnects the touch callbacks, and shows the mini-game menu.
	/// </summary>
	public void OnBtnClickBubbles()
	{
		Debug.Log("OnBtnClickBubbles");
		
		if(SoundManager.IsMusicSourcePlaying())
		{
			SoundManager.PauseBackgroundMusic();
            this.playButtonIcon.spriteName = this.btnPlayIcon;
            labelText1.text = labelText2.text = string.Empty;
		}
		
		if(this.isRecordingVoice)
		{
			this.isRecordingVoice = false;
			this.btnSpeaker.SetActive(true);
			this.btnSpeakerIcon.spriteName = "btnSpeakerOff";
			this.btnMicrophoneIcon.spriteName = "btnMicOff";
			VoiceRecorder.Instance().StopRecordingVoice();
		}
		
		if(SoundManager.IsVoiceSourcePlaying())
		{
			SoundManager.StopVoice();
			this.btnSpeaker.SetActive(true);
            this.btnSpeakerIcon.spriteName = "btnSpeakerOff";
		}

        PlayDefaultAnimation();
        this.Show(false);
        miniGameMenu.Show(true);
    }

    public void OnBtnClickPurchase()
    {
        Debug.Log("OnBtnClickPurchase");

        SongsPurchaseMenu.Show();
    }

	/// <summary>
	/// Flips recording and the mic icon, then calls PlayKaraoke. PlayKaraoke reloads the track, so
	/// SetData picks the instrumental clip while recording and the vocal clip otherwise.
	/// </summary>
	public void OnBtnClickRecordVoice()
	{
		Debug.Log("OnBtnClickRecordVoice");
		
		this.isRecordingVoice = !this.isRecordingVoice;
		
		this.btnMicrophoneIcon.spriteName = (this.isRecordingVoice) ? "btnMicOn" : "btnMicOff";

		PlayKaraoke();
	}
	
	/// <summary>
	/// Toggles playback of VoiceRecorder's recorded clip. OnPlaybackFinished, hooked to
	/// SoundManager.OnVoiceComplete, sets the icon back to off.
	/// </summary>
	public void OnBtnClickPlayVoice()
	{
		Debug.Log("OnBtnClickPlayVoice");
		 
		if(!SoundManager.IsVoiceSourcePlaying())
		{
			SoundManager.PlayVoice(VoiceRecorder.Instance().RecordedClip);
			
			this.btnSpeakerIcon.spriteName = "btnSpeakerOn";
		}
		else
		{
			SoundManager.StopVoice();
			
			this.btnSpeakerIcon.spriteName = "btnSpeakerOff";
		}
	}
	
	/// <summary>
	/// Toggles the background music source. Starting mutes the main screen's sound and stops any
	/// recorded voice first. Pausing shows the speaker button only when a recorded clip exists and
	/// recording is not in progress.
	/// </summary>
	public void Play()
	{
		if(!SoundManager.IsMusicSourcePlaying())
		{
            this.mainScreen.StopBackgroundMusic();

            SoundManager.StopVoice();

            this.btnSpeaker.SetActive(false);
			this.btnSpeakerIcon.spriteName = "btnSpeakerOff";
			
			SoundManager.PlayBackGroundMusic();
			
            this.playButtonIcon.spriteName = this.btnPauseIcon;

            UILocalize localize = titleLabel.GetComponent<UILocalize>();
            localize.SetKey("config.TrackId_" + currentTrackId);
		}
		else
		{
			this.btnSpeaker.SetActive(VoiceRecorder.Instance().RecordedClip != null && !VoiceRecorder.Instance().IsRecording);
			
			SoundManager.PauseBackgroundMusic();
			
            this.playButtonIcon.spriteName = this.btnPlayIcon;

            labelText1.text = labelText2.text = string.Empty;
            PlayDefaultAnimation();
		}
	}
	
	/// <summary>
	/// Stops voice playback, starts or stops recording to match isRecordingVoice, then reloads the
	/// current track through PlayNext. Because SetData reads isRecordingVoice, the reload swaps
	/// between the instrumental and vocal clips, and playback resumes only if music was already
	/// playing.
	/// </summary>
	public void PlayKaraoke()
	{
        if(SoundManager.IsVoiceSourcePlaying())
        {
            SoundManager.StopVoice();

            this.btnSpeakerIcon.spriteName = "btnSpeakerOff";
        }

		if(this.isRecordingVoice)
		{
            CatEventAudio.Instance().Play(CatEventAudio.CatEvent.SingWithCat, string.Empty, true);
			this.btnSpeaker.SetActive (false);
			VoiceRecorder.Instance().StartRecordingVoice("record");
		}
		else
		{
			VoiceRecorder.Instance().StopRecordingVoice();

            this.btnSpeaker.SetActive(!SoundManager.IsMusicSourcePlaying());
        }

		PlayNext(currentTrack); 
	}

	/// <summary>
	/// Acts as a restart button. If at least one whole second has played it seeks to 0; otherwise
	/// it steps back. The int cast truncates, so 0.7 s counts as 0 and steps back. Stepping back
	/// from track 1 gives 0, which PlayNext turns into 1.
	/// </summary>
	public void PlayPrevious()
    {
        if((int)SoundManager.GetBackgroundMusicTime() > 0)
        {
            SoundManager.SetBackgroundMusicTime(0);
        }
        else
        {
            currentTrack--;
            PlayNext(currentTrack);
        }
	}
	
	/// <summary>
	/// Loads the track at currentTrack after bringing it into range: with 5 tracks, 6 becomes 1.
	/// The playing state is read before SetData swaps the clip, so a paused player stays paused on
	/// the new track and a playing one restarts.
	/// </summary>
	public void PlayNext(int index)
    {
        SoundManager.SetBackgroundMusicTime(0);

        currentTrack = (currentTrack < 1 || currentTrack > TrackList.GetTracks().Count) ? 1 : currentTrack;
		bool isPlaying  = SoundManager.IsMusicSourcePlaying();
		SetData(currentTrack, TrackList.GetTracks()[currentTrack]);
		if(isPlaying)
			SoundManager.PlayBackGroundMusic();
	}

    /// <summary>
    /// Stops rather than pauses, and rewinds both the slider and the music position to 0.
    /// </summary>
    public void Stop()
	{
		SoundManager.StopBackgroundMusic();
        this.playButtonIcon.spriteName = this.btnPlayIcon;

		musicSlider.value = 0;
		SoundManager.SetBackgroundMusicTime(0);

        PlayDefaultAnimation();
	}

    /// <summary>
    /// Does nothing while a cat event is not Stopped, so it never cuts into an event animation.
    /// Otherwise it puts mout1mute on layer 1 and cross-fades to it and to default over 0.5 s.
    /// </summary>
    public void PlayDefaultAnimation()
    {
        if (CatEventAudio.Instance().CurrentState != CatEventAudio.PlayState.Stopped)
            return;

        World3D.Instance.catModel.GetComponent<Animation>()["mout1mute"].layer = 1;
        World3D.Instance.catModel.GetComponent<Animation>().CrossFade("mout1mute", 0.5f);
        World3D.Instance.catModel.GetComponent<Animation>().CrossFade("default", 0.5f);
    }

    public void PlayDefaultAnimationStopTalk()
    {
    }

    private void SetKaraokeBgVisibility(bool visible)
    {
        this.uiKaraokeBg.gameObject.SetActive(visible);
    }

	/// <summary>
	/// The song's end resets it to the start and shows the play icon.
	/// </summary>
	private void OnMusicFinished()
	{
        Stop();
        this.playButtonIcon.spriteName = btnPlayIcon;
    }

    private void OnPlaybackFinished()
    {
        this.btnSpeakerIcon.spriteName = "btnSpeakerOff";
    }

	/// <summary>
	/// The id must contain "Track", otherwise delimiters[1] is out of range. For id "Track3" and
	/// language "English", the clip names are "TrackEnglish3" and "TrackInstrumentalEnglish3".
	/// </summary>
	public void SetData(int index, string id)
	{
        currentTrackId = id;
        UILocalize localize = titleLabel.GetComponent<UILocalize>();
        localize.SetKey("config.TrackId_" + currentTrackId);
        labelText1.text = labelText2.text = string.Empty;
        currentTrack = index;
        string[] delimiters = id.Split(new string[] { "Track" }, StringSplitOptions.None);
        string regularVoice = string.Format("Track{0}{1}", Localization.language, delimiters[1]);
		string karaokeVoice = string.Format("TrackInstrumental{0}{1}", Localization.language, delimiters[1]);
		string track = this.isRecordingVoice ? karaokeVoice : regularVoice;
		// music.length is read right after, so the chosen clip must be available from DLCManager.
		music = DLCManager.GetData<AudioClip>(track);
        SoundManager.SetBackgroundMusicClip(music);
        totalTimeLabel = this.FormatTime(music.length);

        // The clipsStates data is global and cleared on every load. A track with no text file
        // leaves it empty, which RunTextAnimation skips.
        GameGlobals.clipsStates.Data.Clear();

        var fileLoader = new GameStateStorage();
        // Timing data always comes from the vocal clip's name plus "Text", even while recording,
        // so both clips share one timeline.
        var jsonData = fileLoader.readFileFromDLC<ClipsStates>(regularVoice + "Text");
        if (jsonData != null)
        {
            GameGlobals.clipsStates.Data.AddRange(jsonData.Data);
            foreach (var soundBackground in GameGlobals.clipsStates.Data)
            {
                foreach (var clipLayer in soundBackground.ClipLayers)
				{
					// RunTextAnimation scans AnimationData from the end and takes the first entry
					// that has started, which depends on this sorted order.
					clipLayer.AnimationData.Sort();
				}
            }
        }
    }

    /// <summary>
    /// Floors to whole seconds and formats as m:ss. For 125.7, minutes is 2 and seconds is 5,
    /// giving "2:05". Minutes are not capped, so 3725 gives "62:05".
    /// </summary>
    private string FormatTime(float time)
    {
        float seconds = Mathf.Floor(time % 60);
        float minutes = Mathf.Floor(time / 60); 
        if (seconds < 10)
            return minutes + ":0" + seconds;
        else
            return minutes + ":" + seconds;
    }

    /// <summary>
    /// Runs each frame during playback while no cat event is playing. For each layer it scans
    /// animation entries from last to first, skips those not yet started, and cross-fades to the
    /// latest started state on layer i at the entry's speed. It then shows the newest text entry
    /// that has begun.
    /// </summary>
    private void RunTextAnimation()
    {
        if(CatEventAudio.Instance().CurrentState != CatEventAudio.PlayState.Stopped)
            return;

        ClipsStates backgroundState = GameGlobals.clipsStates;
        // Only the first clip entry is used; a track with no text file has none to show.
        if (backgroundState.Data.Count == 0)
            return;
        ClipEntry soundBackground = backgroundState.Data[0];

        for (int i = 0; i < soundBackground.ClipLayers.Count; i++)
        {
            // While recording, only the first layer is animated.
            if (i > 0 && isRecordingVoice)
                break;
            ClipLayer clipLayer = soundBackground.ClipLayers[i];
            for (int j = clipLayer.AnimationData.Count - 1; j >= 0; j--)
            {
                AnimationStateOnAuidoClip animationOnAudioClipState = clipLayer.AnimationData[j];
                if (SoundManager.GetBackgroundMusicTime() < animationOnAudioClipState.AnimationStartTime)
                    continue;

                // An enabled state means this entry is already playing, so the scan stops instead
                // of restarting the fade every frame.
                if (World3D.Instance.catModel.GetComponent<Animation>()[animationOnAudioClipState.NewAnimationState].enabled)
                    break;

                World3D.Instance.catModel.GetComponent<Animation>()[animationOnAudioClipState.NewAnimationState].speed = animationOnAudioClipState.AnimationSpeed;
                World3D.Instance.catModel.GetComponent<Animation>()[animationOnAudioClipState.NewAnimationState].layer = i;
                World3D.Instance.catModel.GetComponent<Animation>().CrossFade(animationOnAudioClipState.NewAnimationState, 0.5f);
                break;
            }
        }

        // Strict > means that at exactly a line's start time, the previous line is still shown.
        for (int j = soundBackground.GetClipLayer(null).TextData.Count - 1; j >= 0; j--)
        {
            TextStateOnAuidoClip backgroundOnAudioClipState = soundBackground.GetClipLayer(null).TextData[j];
            if (SoundManager.GetBackgroundMusicTime() > backgroundOnAudioClipState.TextStartTime)
            {
                this.ShowOnScreenText(backgroundOnAudioClipState);
                break;
            }
        }
    }

    /// <summary>
    /// Builds the sung-so-far text from timed chunks whose Delay values add up from TextStartTime.
    /// Example: start 10, chunks "Hel" and "lo" of 0.5 each, time 10.7: the first window 10–10.5
    /// misses, the second 10.5–11 hits, giving "Hello ". That length is then marked orange in the
    /// labels.
    /// </summary>
    void ShowOnScreenText(TextStateOnAuidoClip backgroundOnAudioClipState)
	{
        string text1 = GetText(backgroundOnAudioClipState, true);
		string text2 = GetText(backgroundOnAudioClipState, false);
		string showedString = string.Empty;
		float srtTime = 0.0f;
		float backgroundTextStartTime = 0.0f;
		float backgroundTextEndTime = 0.0f;
		bool visibility = false;
        // If the time is past every chunk's window, all words are appended and the whole line is
        // highlighted.
        foreach (var textHighlightData in backgroundOnAudioClipState.TextHighlightData)
        {
            foreach (var textData in textHighlightData.Data)
            {
                backgroundTextStartTime = backgroundOnAudioClipState.TextStartTime + srtTime;
                backgroundTextEndTime = backgroundTextStartTime + textData.Delay;
                srtTime = srtTime + textData.Delay;
                showedString = showedString + textData.Text;
                if (SoundManager.GetBackgroundMusicTime() >= backgroundTextStartTime && SoundManager.GetBackgroundMusicTime() <= backgroundTextEndTime)
                {
                    visibility = true;
                    break;
                }
            }
            showedString = showedString + " ";
            if (visibility)
                break;
        }
        if (SoundManager.GetBackgroundMusicTime() < backgroundOnAudioClipState.TextStartTime)
            showedString = string.Empty;

        // Re-inserts the newline at the same offset it has in NewTextState, so characters past it
        // count toward the second label. Text not yet longer than that offset stays on the first
        // line.
        int index = backgroundOnAudioClipState.NewTextState.IndexOf ('\n');
		
		if (index > -1 && showedString.Length > index)
				showedString = showedString.Insert (index, "\n");
		
        string[] withNewString = showedString.Split(new Char[] { '\n' });

        // White is inserted before orange is inserted at 0, so the sung length still counts from
        // the start of the plain text.
        text1 = text1.Insert(withNewString[0].Trim().Length, "[FFFFFF]");
        text1 = text1.Insert(0, "[FF6A00]");

        if (withNewString.Length >= 2)
        {
            text2 = text2.Insert(withNewString[1].Trim().Length, "[FFFFFF]");
            text2 = text2.Insert(0, "[FF6A00]");
        }

        labelText1.text = text1;
        labelText2.text = text2;
	}

	/// <summary>
	/// Returns the part before or after the first newline, with an empty bottom part when there is
	/// none. As a side effect it shows the lyric background whenever the line has text.
	/// </summary>
	string GetText(TextStateOnAuidoClip backgroundOnAudioClipState, bool isTop)
	{
        SetKaraokeBgVisibility(backgroundOnAudioClipState.NewTextState.Length > 0);
        string[] newTextState = backgroundOnAudioClipState.NewTextState.Split(new Char[] { '\n' });
        if(isTop)
            return string.Format("{0}", newTextState[0]);

        return string.Format("{0}", (newTextState.Length >= 2 ? newTextState[1] : string.Empty));
    }

    /// <summary>
    /// Runs when a slider drag ends and seeks the music to the released position.
    /// </summary>
    private void OnMusicSliderDraged()
    {
        SoundManager.SetBackgroundMusicTime(musicSlider.value * music.length);
    }

    void OnRightPaw()
    {
        CatEventAudio.Instance().StopInterrupt();
        CatEventAudio.Instance().Play(CatEventAudio.CatEvent.Paw, string.Empty, true);
    }

    /// <summary>
    /// Moves roof to z 0 and activates blockUI while clapHead2 plays; ClapHeadFinish reverses both
    /// when the event calls back.
    /// </summary>
    void OnLefttPaw()
    {
        CatEventAudio.Instance().StopInterrupt();
		blockUI.SetActive(true);
		roof.transform.localPosition = new Vector3(roof.transform.localPosition.x,roof.transform.localPosition.y, 0.0f);
        CatEventAudio.Instance().Play(CatEventAudio.CatEvent.PlayWithCatHead,  "clapHead2",  false, ClapHeadFinish);
    }
    void OnTail()
    {
        CatEventAudio.Instance().StopInterrupt();
        CatEventAudio.Instance().Play(CatEventAudio.CatEvent.Laugh, string.Empty, true);
    }

    void OnRightLeg()
    {
        CatEventAudio.Instance().StopInterrupt();
        CatEventAudio.Instance().Play(CatEventAudio.CatEvent.Laugh, string.Empty, true);
    }

    void OnLeftLeg()
    {
        CatEventAudio.Instance().StopInterrupt();
        CatEventAudio.Instance().Play(CatEventAudio.CatEvent.Laugh, string.Empty, true);
    }

    /// <summary>
    /// The first three taps play clapHead. The next tap chooses with Next(0, 2) between another
    /// named animation and the clapHead2 sequence used by OnLefttPaw, then resets the count to 3.
    /// </summary>
    void OnHead()
    {
        CatEventAudio.Instance().StopInterrupt();
        if (clapHeadCount > 0)
        {
            CatEventAudio.Instance().Play(CatEventAudio.CatEvent.PlayWithCatHead, "clapHead", false);
            clapHeadCount--;
        }
        else
        {
            if (RandomUtils.GetRandom().Next(0, 2) == 1)
            {
                CatEventAudio.Instance().Play(CatEventAudio.CatEvent.PlayWithCatHead, "lica_ne_kasatjsja", false);
            }
            else
            {
                blockUI.SetActive(true);
                roof.transform.localPosition = new Vector3(roof.transform.localPosition.x, roof.transform.localPosition.y, 0.0f);
                CatEventAudio.Instance().Play(CatEventAudio.CatEvent.PlayWithCatHead, "clapHead2", false, ClapHeadFinish);
            }
            clapHeadCount = 3;
        }
    }

    void OnStomach()
    {
        CatEventAudio.Instance().StopInterrupt();
        CatEventAudio.Instance().Play(CatEventAudio.CatEvent.PlayWithCatBody, string.Empty, true);
    }

	void ClapHeadFinish()
	{
		ClosePalm();
		blockUI.SetActive(false);
	}
	
	/// <summary>
	/// Returns roof to z 1000, the position set in Awake; OnLefttPaw and OnHead bring it to z 0.
	/// </summary>
	void ClosePalm()
	{
		roof.transform.localPosition = new Vector3(roof.transform.localPosition.x,roof.transform.localPosition.y, 1000.0f);
	}

    void PlayIdleByTime()
    {
        if (DateTime.Now < NextActionDate) return;
        // Rescheduling comes before the busy check, so a skipped idle waits a whole new random
        // delay instead of retrying on the next frame.
        UpdateNextActionDate();
        
        if (SoundManager.IsMusicSourcePlaying() || SoundManager.IsVoiceSourcePlaying() || CatEventAudio.Instance().CurrentEventState != CatEventAudio.CatEvent.None)
            return;

        CatEventAudio.Instance().Play(CatEventAudio.CatEvent.Idle, string.Empty, true);
    }

    void UpdateNextActionDate()
    {
        // The next idle attempt is a Next(20, 60) number of seconds from now.
        NextActionDate = DateTime.Now.AddSeconds(RandomUtils.GetRandom().Next(20, 60));
    }
}
