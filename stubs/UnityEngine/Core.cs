// Stand-in for UnityEngine's value types and static services (Vector, Color, Time, Input, Screen,
// Application, PlayerPrefs, JsonUtility, Resources, Debug, ...), on this machine and the simulated clock.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }

        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }

        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }

        public static Vector3 operator *(Vector3 a, float k) { return new Vector3(a.x * k, a.y * k, a.z * k); }

        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }

        public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
    }

    public struct Quaternion
    {
        public static Quaternion identity { get { return new Quaternion(); } }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white { get { return new Color(1, 1, 1, 1); } }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public Vector2 size { get { return new Vector2(width, height); } }
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public int fontSize;
    }

    public class TextGenerator
    {
        // 文字数 × フォントサイズ
        public float GetPreferredWidth(string str, TextGenerationSettings settings) { return str.Length * settings.fontSize; }
    }

    public static class Mathf
    {
        public static float Clamp01(float value) { return value < 0 ? 0 : (value > 1 ? 1 : value); }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>
        /// NextDouble never returns 1 and cannot be seeded here; Unity's Random.value can return
        /// both 0 and 1.
        /// </summary>
        public static float value { get { return (float)random.NextDouble(); } }
    }

    public static class Time
    {
        public static float time { get { return (float)Host.clock; } }
    }

    public static class Input
    {
        public static Vector3 mousePosition { get { return Host.mousePosition; } }

        public static bool GetMouseButtonDown(int button) { return button == 0 && Host.tapDown; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920×1080 unless code sets them; Unity reports the real screen size and has no
        /// setters for these.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor, WebGLPlayer }

    public enum SystemLanguage { Chinese, ChineseSimplified, ChineseTraditional, English, French, German, Japanese, Korean, Spanish, Unknown }

    public static class Application
    {
        /// <summary>
        /// Settable here, as Program does with --data; in Unity this path is read-only and chosen
        /// per platform.
        /// </summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "data");
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static bool isEditor { get { return false; } }

        public static void OpenURL(string url) { Host.Out.WriteLine("open url: " + url); }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
    }

    // くるくる表示は何も出さない
    public static class Handheld
    {
        public static void StartActivityIndicator() { }

        public static void StopActivityIndicator() { }
    }

    public static class ScreenCapture
    {
        // 描画しないので空白の 1x1 PNG を書く
        public static void CaptureScreenshot(string filename)
        {
            string path = Path.Combine(Application.persistentDataPath, filename);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII="));
            Host.Out.WriteLine("screenshot: " + path);
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Host.Out.WriteLine("log: " + message); }

        public static void LogWarning(object message) { Host.Out.WriteLine("warning: " + message); }

        public static void LogError(object message) { Host.Out.WriteLine("error: " + message); }
    }

    public static class LayerMask
    {
        private static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

        // 組み込み以外の名前は 8 番から順に割り当てる
        public static int NameToLayer(string layerName)
        {
            // An unknown name is added here and gets the next index; Unity returns -1 for a name
            // that is not a defined layer.
            if (!layers.Contains(layerName)) layers.Add(layerName);
            return layers.IndexOf(layerName);
        }
    }

    // persistentDataPath の PlayerPrefs.json に保存する
    public static class PlayerPrefs
    {
        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        private static Dictionary<string, string> Read()
        {
            return File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
        }

        public static bool HasKey(string key) { return Read().ContainsKey(key); }

        public static string GetString(string key, string defaultValue = "")
        {
            return Read().TryGetValue(key, out string value) ? value : defaultValue;
        }

        /// <summary>
        /// Every SetString rewrites the file at once and every read reloads it; Unity keeps the
        /// values in memory and writes them on Save or on quit.
        /// </summary>
        public static void SetString(string key, string value)
        {
            Dictionary<string, string> all = Read();
            all[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// With fields included, System.Text.Json also writes public properties and skips private
        /// [SerializeField] fields, unlike Unity's JsonUtility, which takes public and
        /// [SerializeField] fields only.
        /// </summary>
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), options); }

        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, options); }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        // Resources/ 以下のファイル (拡張子は問わない) は TextAsset、それ以外はホストのプレハブ
        public static Object Load(string path)
        {
            if (cache.TryGetValue(path, out Object found)) return found;
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path)) : null;
            Object loaded = file != null ? new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) } : Host.PrefabProvider?.Invoke(path);
            cache[path] = loaded;
            return loaded;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }

        public string text { get; private set; }
    }

    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class Font : Object
    {
        public Font(string name) { this.name = name; }
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        /// <summary>
        /// min and max are dropped here; in Unity they only shape the Inspector slider, so values
        /// are not clamped at run time there either.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitUntil : YieldInstruction
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    public class Coroutine : YieldInstruction
    {
        internal bool done;
    }
}
