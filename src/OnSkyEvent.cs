/*
 * Turns two cloud layers about the y axis on each physics step, at separate speeds scaled by the
 * step length.
 */
using UnityEngine;

public class OnSkyEvent : MonoBehaviour 
{

	public Transform bigClouds;
	public Transform smallClouds;

	public float bigCloudsSpeed;
	public float smallCloudsSpeed;

	private void FixedUpdate() 
	{

		bigClouds.RotateAround(new Vector3(0, 1, 0), bigCloudsSpeed * Time.deltaTime);
		smallClouds.RotateAround (new Vector3(0, 1, 0), smallCloudsSpeed * Time.deltaTime);

	}

	
}
