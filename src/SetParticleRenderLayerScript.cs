/*
 * On start, copies the sprite renderer's sorting layer and order to the particle system's
 * renderer, so particles sort alongside the sprite.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
[RequireComponent(typeof(SpriteRenderer))]
public class SetParticleRenderLayerScript : MonoBehaviour
{
	private void Start()
	{
		SpriteRenderer sprite = GetComponent<SpriteRenderer>();
		GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingLayerID = sprite.sortingLayerID;
		GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingOrder = sprite.sortingOrder;
	}
}
