// Stand-in for Unity's built-in components that the scripts use (Camera, Animator, AudioSource,
// SpriteRenderer, Canvas): they keep what the scripts set, and the audio prints what plays.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        // MainCamera タグのアクティブなカメラ
        public static Camera main
        {
            get { return Host.Live().Where(go => go.tag == "MainCamera" && go.activeInHierarchy).Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null); }
        }

        // 投影はしない: 引数をそのまま返す
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        // 設定された値 (トリガーは "set")、画面表示用
        public IEnumerable<KeyValuePair<string, string>> Values { get { return values; } }

        public void SetBool(string name, bool value) { values[name] = value ? "true" : "false"; }

        public void SetInteger(string name, int value) { values[name] = value.ToString(); }

        /// <summary>
        /// A trigger stays "set" here until the name is set again; Unity's Animator clears a
        /// trigger once a transition uses it, and this stub runs no states at all.
        /// </summary>
        public void SetTrigger(string name) { values[name] = "set"; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float time;
        public float volume = 1f;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Host.Out.WriteLine("audio: play " + clip?.name + " volume " + volume.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public void Stop()
        {
            if (isPlaying) Host.Out.WriteLine("audio: stop " + clip?.name);
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip oneShot) { Host.Out.WriteLine("audio: se " + oneShot?.name); }
    }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Canvas : Behaviour
    {
        public int sortingOrder;
    }
}
