// Stand-in for Unity's scene components (Camera, Renderer, SpriteRenderer, ParticleSystem and its renderer, Rigidbody2D,
// Animation, AnimationState). Nothing is drawn or simulated beyond the state that the game reads back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingLayerID;
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer { }

    /// <summary>The particles' own renderer, which comes with a ParticleSystem as in Unity.</summary>
    public class ParticleSystemRenderer : Renderer { }

    /// <summary>A played system stays alive for its duration in real time.</summary>
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        public float duration = 0.5f;
        private float playedAt = float.NegativeInfinity;

        public void Play() { playedAt = Time.realtimeSinceStartup; }

        public bool IsAlive() { return Time.realtimeSinceStartup - playedAt < duration; }
    }

    public enum ForceMode2D { Force, Impulse }

    /// <summary>Falls under gravity each frame, in the local units of the UI it sits in.</summary>
    public class Rigidbody2D : Component
    {
        public static float gravity = -400f;
        public Vector2 velocity;
        public float angularVelocity;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) { velocity = velocity + force; }

        public void AddTorque(float torque) { angularVelocity += torque; }

        internal void Step()
        {
            velocity.y += gravity * Time.deltaTime;
            transform.localPosition = transform.localPosition + (Vector3)(velocity * Time.deltaTime);
        }
    }

    public class AnimationState
    {
        public string name;
        public int layer;
        public float speed = 1f;
        public bool enabled;
        public readonly List<Transform> mixingTransforms = new List<Transform>();

        public void AddMixingTransform(Transform mix) { mixingTransforms.Add(mix); }
    }

    /// <summary>States are made on first use by name; CrossFade marks the clip playing on its layer.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        private Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        public readonly List<string> queued = new List<string>();

        public AnimationState this[string stateName]
        {
            get
            {
                if (!states.TryGetValue(stateName, out var s)) states[stateName] = s = new AnimationState { name = stateName };
                return s;
            }
        }

        public IEnumerator GetEnumerator() { return states.Values.ToList().GetEnumerator(); }

        public bool IsPlaying(string stateName) { return states.TryGetValue(stateName, out var s) && s.enabled; }

        public void CrossFade(string animation, float fadeLength = 0.3f)
        {
            var target = this[animation];
            foreach (var s in states.Values) if (s.layer == target.layer) s.enabled = false;
            target.enabled = true;
            queued.Clear();
        }

        public void CrossFadeQueued(string animation, float fadeLength = 0.3f) { queued.Add(animation); }

        internal override void CopyFrom(Component source, Func<object, object> remap)
        {
            foreach (AnimationState s in (Animation)source)
            {
                var copy = this[s.name];
                copy.layer = s.layer; copy.speed = s.speed; copy.enabled = s.enabled;
            }
        }
    }
}
