// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.Events) and scene loading
// (UnityEngine.SceneManagement): the components keep their values, Button calls its listeners.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
        public Font font;
        public int fontSize = 14;

        public TextGenerationSettings GetGenerationSettings(Vector2 extents) { return new TextGenerationSettings { font = font, fontSize = fontSize }; }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Button : Behaviour
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent : UnityEvent { }
    }

    public class HorizontalLayoutGroup : Behaviour
    {
        public RectOffset padding = new RectOffset();
        public float spacing;
    }

    public class LayoutElement : Behaviour
    {
        public float minWidth;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }

        /// <summary>
        /// Only listeners added with AddListener run here; Unity's UnityEvent also calls the
        /// persistent listeners set in the Inspector.
        /// </summary>
        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    // 読み込みはホストに登録されたビルダーで行う (次のフレームで)
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName) { return Host.RequestScene(sceneName); }
    }
}
