// Stand-in for the Unity engine's UI, events and event-system types, written for MagicOverhaul
// (see Object.cs). Graphics only hold their values; the host reads them and clicks buttons.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>
    /// Only listeners added through AddListener are kept and called, unlike Unity, whose UnityEvent
    /// also calls persistent listeners set in the Inspector and offers RemoveListener.
    /// </summary>
    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke()
        {
            foreach (var l in listeners.ToArray()) l();
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
    }

    public class Image : Graphic
    {
        public float fillAmount { get; set; } = 1f;
        public Sprite sprite { get; set; }
    }

    public class Selectable : Behaviour { }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    /// <summary>
    /// This stub has a parameterless constructor and only the drag delta, unlike Unity, whose
    /// PointerEventData is built from an EventSystem.
    /// </summary>
    public class PointerEventData
    {
        public Vector2 delta { get; set; }
    }
}
