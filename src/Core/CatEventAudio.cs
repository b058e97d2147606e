/*
 * Keeps one shared instance that maps each CatEvent to clip descriptions read from resource
 * templates when the instance is built, then plays a chosen clip on SoundManager's cat-event
 * AudioSource and caches loaded clips by resource path. A successful Play records the event, clip
 * entry and Playing state. StopInterrupt clears them, stops and empties the source, and calls
 * World3D.Instance.PlayDefaultAnimation. StopEvent does the same and then runs the callback given
 * to the four-argument Play. A microphone recorder in the same file trims its fixed-length
 * recording to the wall-clock time spent recording.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Core{
public class CatEventAudio{
/// <summary>
/// Created on the first call to Instance; the private constructor stops other code from making a
/// second one.
/// </summary>
private static CatEventAudio instance;
public delegate void StopHandler();

/// <summary>
/// Set by the four-argument Play and cleared by StopInterrupt, so StopEvent must read it before
/// calling StopInterrupt.
/// </summary>
private StopHandler onStop;
/// <summary>
/// Only events whose template loaded with at least one entry get a key; Play returns without effect
/// for the rest.
/// </summary>
private Dictionary<CatEvent, ClipsStates> clipStates=new Dictionary<CatEvent, ClipsStates>();
/// <summary>
/// Keyed by FolderPath + "/" + clip id, the same string passed to Resources.Load.
/// </summary>
private Dictionary<string, AudioClip> clipCache=new Dictionary<string, AudioClip>();
private PlayState currentState;
private CatEvent currentEventState;
private static string templateName="template";
private ClipEntry currentClipEntry;

private CatEventAudio(){
Init();
}

public static CatEventAudio Instance(){
	if(instance==null){
		instance=new CatEventAudio();
	}return instance;
}
public PlayState CurrentState{
	get{return currentState;}
	set{currentState=value;}
}

public enum PlayState{
Stopped, Playing
}

public enum CatEvent{
None, Idle, Hello, Bye, SingWithCat, Toasts, CatRandomTalk,
PlayWithCatBody, PlayWithCatHead, Understand, Tail, Paw, Laugh, LevelUp, LevelLose, WinGame, HideBubbleDevices, ShowBubbleDevices, BubbleGameIdle, BubbleOutside
}

public CatEvent CurrentEventState{
	get{return currentEventState;}
	set{currentEventState=value;}}public ClipEntry CurrentClipEntry{
get{return currentClipEntry;}
set{currentClipEntry=value;}
}

/// <summary>
/// Runs from the constructor; a second call would throw, because Dictionary.Add rejects events that
/// are already loaded.
/// </summary>
public void Init(){
	var reader=new GameStateStorage();
	LoadClips(CatEventAudio.CatEvent.LevelUp, reader, "Audio/BubbleGame/LevelUp");
	LoadClips(CatEventAudio.CatEvent.LevelLose, reader, "Audio/BubbleGame/LevelLoose");
	LoadClips(CatEventAudio.CatEvent.WinGame, reader, "Audio/BubbleGame/WinGame");
	LoadClips(CatEventAudio.CatEvent.HideBubbleDevices, reader, "Audio/BubbleGame/HideBubbleDevices");
	LoadClips(CatEventAudio.CatEvent.ShowBubbleDevices, reader, "Audio/BubbleGame/ShowBubbleDevices");
	LoadClips(CatEventAudio.CatEvent.BubbleGameIdle, reader, "Audio/BubbleGame/Idle");
	LoadClips(CatEventAudio.CatEvent.BubbleOutside, reader, "Audio/BubbleGame/BubbleOutsdie");
	LoadClips(CatEventAudio.CatEvent.Hello, reader, "Audio/Hello");
	LoadClips(CatEventAudio.CatEvent.Bye, reader, "Audio/Bye");
	LoadClips(CatEventAudio.CatEvent.Idle, reader, "Audio/Idle");
	LoadClips(CatEventAudio.CatEvent.Laugh, reader, "Audio/Laught");
	LoadClips(CatEventAudio.CatEvent.Tail, reader, "Audio/Tail");
	LoadClips(CatEventAudio.CatEvent.Paw, reader, "Audio/Paw");
	LoadClips(CatEventAudio.CatEvent.Understand, reader, "Audio/Understand");
	LoadClips(CatEventAudio.CatEvent.SingWithCat, reader, "Audio/SingWithCat");
	LoadClips(CatEventAudio.CatEvent.Toasts, reader, "Audio/Tosts");
	LoadClips(CatEventAudio.CatEvent.CatRandomTalk, reader, "Audio/CatRandomTalk");
	LoadClips(CatEventAudio.CatEvent.PlayWithCatBody, reader, "Audio/PlayWithCatBody");
	LoadClips(CatEventAudio.CatEvent.PlayWithCatHead, reader, "Audio/PlayWithCatHead");
}

/// <summary>
/// Stores the callback after the inner Play call has returned, so a later StopEvent invokes it.
/// </summary>
public void Play(CatEvent eventState, string path, bool isRandom, StopHandler delegateOnStop){Play(eventState, path,isRandom);
onStop=delegateOnStop;
}

public void Play(CatEvent eventState, string path, bool isRandom){
		ClipsStates getClip=null;
	
		clipStates.TryGetValue(eventState, out getClip);
		
		if(getClip==null){return;
		}

		ClipEntry clipEntry=null;

		// Random mode takes the path from the chosen entry's Id; otherwise path must equal an
		// entry's Id.
		if(isRandom){
			clipEntry=getClip.GetRandomClipEntry();
			path=clipEntry==null ? string.Empty : clipEntry.Id;
		}else{
			clipEntry=getClip.GetClipEntryById(path);
		}

		if(clipEntry==null){return;	}

		AudioClip audioClip=null;
		// With FolderPath "Audio/Hello" and an Id of "x", the key and resource path are
		// "Audio/Hello/x".
		clipCache.TryGetValue(getClip.FolderPath+"/"+path, out audioClip);

		if(audioClip==null){
			audioClip=Resources.Load(getClip.FolderPath+"/"+path) as AudioClip;

			// Only successful loads are cached, so a missing resource is looked up again on every
			// call.
			if(audioClip!=null){
				clipCache.Add(getClip.FolderPath+"/"+path,audioClip);
			}
		}

		// Any early return leaves the previous event, entry, state and playing clip untouched.
		if(audioClip==null){return;	}

		CurrentEventState=eventState;
CurrentClipEntry=clipEntry;


		SoundManager.instance.catEventSource.clip=audioClip;
		SoundManager.instance.catEventSource.Play();
	CurrentState=PlayState.Playing;

}

/// <summary>
/// Stops without running the callback and discards it.
/// </summary>
public void StopInterrupt(){
	CurrentEventState=CatEventAudio.CatEvent.None;
	CurrentClipEntry=null;
	CurrentState=CatEventAudio.PlayState.Stopped;
	SoundManager.instance.catEventSource.Stop();
	SoundManager.instance.catEventSource.time=0f;
	SoundManager.instance.catEventSource.clip=null;
	onStop=null;
World3D.Instance.PlayDefaultAnimation();
}
public void StopEvent(){
	// The callback runs after state is already Stopped, so it can start a new Play with a new
	// callback that is not overwritten.
	var stopHandler=onStop;
	StopInterrupt();
	if(stopHandler!=null){stopHandler();
	}
}
private void LoadClips(CatEventAudio.CatEvent eventState, GameStateStorage reader, string file){ 				
		if(file==null){return;}
		// Reads file + "/template" as ClipsStates and sets FolderPath so Play can build resource
		// paths.
		var getData=reader.readFileFromResource<ClipsStates>(file+"/"+templateName); if(getData==null || getData.Data.Count==0)return;getData.FolderPath=file;
		clipStates.Add(eventState, getData)
				;}
}

public class VoiceRecorder{
		private static VoiceRecorder instance;
		public AudioClip RecordedClip;
		public DateTime RecordStartTime;
		public DateTime RecordEndTime;

		public VoiceRecorder(){			
		}

		public static VoiceRecorder Instance(){			
			return instance?? (instance=new VoiceRecorder());
		}

		public bool IsRecording{
				// A null device name selects the default microphone.
				get{return Microphone.IsRecording(null);}
		}

		public void StartRecordingVoice(string name){
			RecordedClip=null;
			RecordedClip=Microphone.Start(null, false, 300, 44100);
			RecordStartTime=DateTime.Now;
		}

		public void StopRecordingVoice(){
			Microphone.End(null);
			RecordEndTime=DateTime.Now;
			this.TrimRecording();
		}

		/// <summary>
		/// Derives samples per second from the clip, then keeps that rate times the elapsed
		/// seconds. For example, a 300 s clip of 13,230,000 samples gives 44,100 per second, so 2.5
		/// s keeps 110,250 samples in a new mono 44100 Hz clip.
		/// </summary>
		private void TrimRecording(){
			AudioClip clipToSet=RecordedClip;
			float lengthSec=clipToSet.length;
			float sampleCount=clipToSet.samples;
			float samplesPerSec=sampleCount/lengthSec;
			double elapsedSec=RecordEndTime.Subtract(RecordStartTime).TotalSeconds;
				
			float[] samples=new float[(int)(samplesPerSec*elapsedSec)];
						clipToSet.GetData(samples, 0);
			RecordedClip=AudioClip.Create("RecordedSound", (int)(elapsedSec*samplesPerSec), 1, 44100, false, false);
			RecordedClip.SetData(samples, 0);
		}
}
}
