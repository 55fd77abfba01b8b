// Stand-in for the Unity engine: UI components, gradients and the event system's pointer, which
// the host points at UI objects and clicks.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>A colour at a time of a gradient.</summary>
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    /// <summary>Colours along 0..1; Evaluate interpolates between the keys.</summary>
    [Serializable]
    public class Gradient
    {
        [SerializeField] private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };

        public GradientColorKey[] colorKeys
        {
            get { return m_ColorKeys; }
            set { m_ColorKeys = value; }
        }

        public Color Evaluate(float time)
        {
            GradientColorKey[] keys = m_ColorKeys.OrderBy(k => k.time).ToArray();
            if (keys.Length == 0)
                return Color.white;
            if (time <= keys[0].time)
                return keys[0].color;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                    return Color.Lerp(keys[i - 1].color, keys[i].color, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, time));
            }
            return keys[keys.Length - 1].color;
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>A coloured UI element.</summary>
    public class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
    }

    /// <summary>A UI label.</summary>
    public class Text : Graphic
    {
        [SerializeField] private string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }
    }

    /// <summary>A UI picture, filled up to fillAmount.</summary>
    public class Image : Graphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    /// <summary>A UI slider showing value.</summary>
    public class Slider : MonoBehaviour
    {
        [SerializeField] private float m_Value;

        public float value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }
    }

    /// <summary>A button: a click through the event system invokes onClick.</summary>
    public class Button : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>The event type of onClick.</summary>
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled)
                m_OnClick.Invoke();
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>Marks the receivers of pointer events.</summary>
    public interface IEventSystemHandler
    {
    }

    /// <summary>Receives clicks.</summary>
    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    /// <summary>Receives the pointer entering the object or a child.</summary>
    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    /// <summary>Receives the pointer leaving the object and its children.</summary>
    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    /// <summary>The pointer's state handed to the handlers.</summary>
    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem)
        {
        }

        public GameObject pointerEnter { get; set; }
    }

    /// <summary>
    /// Routes the pointer to UI objects. The host points it at an object (PointAt) and clicks
    /// (Click); these two are host controls, not Unity API.
    /// </summary>
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        private GameObject m_pointed;

        private void OnEnable()
        {
            current = this;
        }

        private void OnDisable()
        {
            if (current == this)
                current = null;
        }

        public bool IsPointerOverGameObject()
        {
            return m_pointed && m_pointed.activeInHierarchy;
        }

        /// <summary>Host control: points at target, or at nothing when null.</summary>
        public void PointAt(GameObject target)
        {
            List<GameObject> from = Chain(m_pointed), to = Chain(target);
            PointerEventData data = new PointerEventData(this) { pointerEnter = target };
            m_pointed = target;

            foreach (GameObject go in from.Where(go => !to.Contains(go)))
                Handlers<IPointerExitHandler>(go).ForEach(h => h.OnPointerExit(data));
            foreach (GameObject go in to.Where(go => !from.Contains(go)))
                Handlers<IPointerEnterHandler>(go).ForEach(h => h.OnPointerEnter(data));
        }

        /// <summary>Host control: clicks the object pointed at; the nearest object up its parents with a click handler takes it.</summary>
        public void Click()
        {
            if (!IsPointerOverGameObject())
                return;
            PointerEventData data = new PointerEventData(this) { pointerEnter = m_pointed };
            foreach (GameObject go in Chain(m_pointed))
            {
                List<IPointerClickHandler> handlers = Handlers<IPointerClickHandler>(go);
                if (handlers.Count > 0)
                {
                    handlers.ForEach(h => h.OnPointerClick(data));
                    return;
                }
            }
        }

        private static List<GameObject> Chain(GameObject target)
        {
            var chain = new List<GameObject>();
            for (Transform t = target ? target.transform : null; t; t = t.parent)
                chain.Add(t.gameObject);
            return chain;
        }

        private static List<T> Handlers<T>(GameObject go)
        {
            return go.GetComponents<T>().Where(h => h is Behaviour b && b.isActiveAndEnabled).ToList();
        }
    }
}
