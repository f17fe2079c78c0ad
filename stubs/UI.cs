// Stands in for the Unity engine (not Unity itself): UnityEvents, the event system and the UI components the game reads and writes. It draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEventBase
    {
    }

    /// <summary>Listeners stand for the calls a scene wires in its inspector, so a copied object keeps them.</summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [SerializeField] private List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        /// <summary>
        /// This count takes in every listener added with AddListener, while Unity's
        /// GetPersistentEventCount counts only the calls wired in the inspector and ignores those
        /// added from code.
        /// </summary>
        public int GetPersistentEventCount() => _listeners.Count;
        public void RemoveListener(UnityAction call) => _listeners.RemoveAll(call.Equals);
        public void Invoke() => _listeners.ToArray().ToList().ForEach(call => call());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [SerializeField] private List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);
        public void Invoke(T0 arg0) => _listeners.ToArray().ToList().ForEach(call => call(arg0));
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnRectTransformDimensionsChange() { }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject { get; private set; }

        private void OnEnable() => current = this;

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }

    public class BaseEventData
    {
        /// <summary>
        /// This stub drops the event system argument, while Unity's BaseEventData keeps it and
        /// reads the current input module and selected object through it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;
    using UnityEngine.Events;

    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    public class Selectable : UIBehaviour
    {
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    /// <summary>Setting the value keeps it in range and tells the listeners when it changes.</summary>
    public class Slider : Selectable
    {
        [SerializeField] private float _value;
        public float minValue;
        public float maxValue = 1;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        public float value
        {
            get => _value;
            set
            {
                float clamped = Math.Clamp(value, minValue, maxValue);
                if (clamped == _value) return;
                _value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        public void SetValueWithoutNotify(float input) => _value = Math.Clamp(input, minValue, maxValue);
    }

    /// <summary>
    /// A click selects and focuses the field; selecting another object, Return or Escape ends the
    /// editing. The text shows in its text component.
    /// </summary>
    public class InputField : Selectable
    {
        [SerializeField] private string _text = "";
        public Text textComponent;
        private bool _editing;

        public string text
        {
            get => _text;
            set
            {
                _text = value;
                if (textComponent != null) textComponent.text = value;
            }
        }

        public bool isFocused => _editing && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;

        public void OnPointerClick(PointerEventData eventData)
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
            _editing = true;
        }

        private void Update()
        {
            if (isFocused && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Escape))) _editing = false;
        }

        private void OnDisable() => _editing = false;
    }
}
