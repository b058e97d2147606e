/*
 * On Start, fixes UIRoot height so UIConstants.VirtualWidth spans the screen width, e.g. 1024 on
 * 2048×1536 gives 768.
 */
using UnityEngine;
using Core;

[RequireComponent(typeof(UIRoot))]
public class ScreenResolution:MonoBehaviour{
void Start(){
	int height=(int)((float)UIConstants.VirtualWidth/Screen.width*Screen.height);
	UIRoot r=GetComponent<UIRoot>();
	r.minimumHeight=height;
	r.maximumHeight=height;
}
}
