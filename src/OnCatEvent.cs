/*
 * Animation-event receivers that show or hide the cup and bubble props, set GameGlobals flags for
 * the bubble game, and start or chain animation clips.
 */
using UnityEngine;
using Core;

/// <summary>
/// Handle Animation events. 
/// </summary>
public class	OnCatEvent : MonoBehaviour{
public Transform cup;
public Transform bubbleBottle;
public Transform bubbleStick;

/// <summary>
/// Resets only the cup; bubble props keep their visibility.
/// </summary>
public void OnDefault(){ 
 cup.GetComponent<Renderer>().enabled=false;
}

public void ShowCup(){ 
	cup.GetComponent<Renderer>().enabled=true;
}

public void HideCup(){ 
		cup.GetComponent<Renderer>().enabled=false;
}

public void ShowBubbleDevices(){
	bubbleBottle.GetComponent<Renderer>().enabled=true;
	bubbleStick.GetComponent<Renderer>().enabled=true;
}
public void HideBubbleDevices(){
	bubbleBottle.GetComponent<Renderer>().enabled=false;
	bubbleStick.GetComponent<Renderer>().enabled=false;
}

public void AllowPushBubble(){
	GameGlobals.pushBubbleAllowed=true;
}

public void DisallowPushBubble(){
	GameGlobals.pushBubbleAllowed=false;
}

public void StartPushBubble(){
	GetComponent<Animation>().CrossFade("pushBubble", 0.5f);
}

public void EndOfPushBubble(){
	// Only when the flag is set: cross-fades to hideBubbleBottle and queues default after it.
	if(GameGlobals.hideBottleAfterPush){
		GetComponent<Animation>().CrossFade("hideBubbleBottle");
		GetComponent<Animation>().CrossFadeQueued("default", 0.5f);
	}
}

public void AllowBubbleSplashForPipeDevice(){
	GameGlobals.bubbleSplashForPipeDevice=true;
}
}
