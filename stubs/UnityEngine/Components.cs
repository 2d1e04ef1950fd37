// Stand-in for Unity's built-in components the scripts use: Camera (main = enabled camera tagged
// MainCamera; WorldToScreenPoint), Canvas, CanvasGroup, Light, Material, AudioSource, ParticleSystem, Rigidbody, Collider and
// SphereCollider (trigger overlaps, see Engine). Nothing is drawn. Not Unity's code.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main => Engine.FindAll<Camera>(false).FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        [field: SerializeField] public float fieldOfView { get; set; } = 60f;

        /// Perspective projection onto Screen: x/y in pixels, z = depth in front of the camera (negative behind).
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            // Always perspective over the whole screen here; Unity also honors orthographic
            // cameras and the camera's viewport rect.
            float pixels = Screen.height * 0.5f / (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            return new Vector3(Screen.width * 0.5f + local.x * pixels / local.z, Screen.height * 0.5f + local.y * pixels / local.z, local.z);
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        [field: SerializeField] public RenderMode renderMode { get; set; }
        [field: SerializeField] public Camera worldCamera { get; set; }
        [field: SerializeField] public float planeDistance { get; set; } = 100f;
        [field: SerializeField] public int sortingOrder { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        [field: SerializeField] public float alpha { get; set; } = 1f;
        [field: SerializeField] public bool interactable { get; set; } = true;
        [field: SerializeField] public bool blocksRaycasts { get; set; } = true;
    }

    public class Light : Behaviour { }

    public class Material : Object { }

    public class AudioSource : Behaviour
    {
        [field: SerializeField] public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true once set, with no clip needed, unlike Unity, where it turns false
        /// when playback ends.
        /// </summary>
        public void Play() => isPlaying = true;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Likewise stays true for good; Unity's turns false once a non-looping system has
        /// finished.
        /// </summary>
        public void Play() => isPlaying = true;
    }

    public class Rigidbody : Component
    {
        [field: SerializeField] public bool useGravity { get; set; } = true;
        [field: SerializeField] public bool isKinematic { get; set; }
    }

    public class Collider : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public bool isTrigger { get; set; }
        internal virtual Vector3 WorldCenter => transform.position;
        internal virtual float WorldRadius => 0f;
        internal bool Overlaps(Collider other) => Vector3.Distance(WorldCenter, other.WorldCenter) <= WorldRadius + other.WorldRadius;
    }

    public class SphereCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        internal override Vector3 WorldCenter => transform.TransformPoint(center);
        internal override float WorldRadius
        {
            get
            {
                var s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }
    }
}
