// Stand-in for the Unity engine's built-in components (UnityEngine): Canvas, CanvasGroup, Camera,
// Renderer, AudioSource, Animator, Animation, ParticleSystem, and the IMGUI GUI/GUIStyle.
// They hold their state; nothing is drawn, played or animated.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public RenderMode renderMode { get; set; }

        // The outermost canvas this one is nested in, or itself.
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() is Canvas c) root = c;
                return root;
            }
        }
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }

    public sealed class Camera : Behaviour
    {
        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Object o in Lifecycle.FindAll(typeof(Camera), false))
                    if (o is Camera c && c.enabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        public int pixelHeight => Screen.height;

        // The stand-in camera maps screen pixels to world units one to one.
        public Vector3 ScreenToWorldPoint(Vector3 p) => new Vector3(p.x, p.y, transform.position.z + p.z);
        public Vector3 WorldToScreenPoint(Vector3 p) => new Vector3(p.x, p.y, p.z - transform.position.z);
        public Vector3 ViewportToWorldPoint(Vector3 p) => ScreenToWorldPoint(new Vector3(p.x * Screen.width, p.y * Screen.height, p.z));
    }

    public class Renderer : Component
    {
        public string sortingLayerName { get; set; } = "Default";
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = clip != null;
        public void PlayDelayed(float delay) => Play();
        public void Stop() => isPlaying = false;
        // Stand-in only: the last one-shot heard and its volume scale (nothing is mixed).
        public AudioClip lastOneShot { get; private set; }
        public float lastOneShotVolume { get; private set; }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) { lastOneShot = clip; lastOneShotVolume = volumeScale; }
    }

    public sealed class Animator : Behaviour
    {
        readonly HashSet<string> triggers = new HashSet<string>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public void SetTrigger(string name) => triggers.Add(name);
        public void ResetTrigger(string name) => triggers.Remove(name);
        public void SetBool(string name, bool value) => bools[name] = value;
        public void SetFloat(string name, float value) => floats[name] = value;

        public void Rebind()
        {
            triggers.Clear();
            bools.Clear();
            floats.Clear();
        }
    }

    public sealed class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }
        // A blank has no clip, so nothing plays.
        public bool Play() => isPlaying = false;
        public void Stop() => isPlaying = false;
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play(bool withChildren = true) => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    public static class GUI
    {
        // Stand-in only: the texts the last frame's OnGUI pass drew (nothing is rendered).
        public static readonly List<string> Labels = new List<string>();

        public static void Label(Rect position, string text, GUIStyle style) => Labels.Add(text);
    }
}
