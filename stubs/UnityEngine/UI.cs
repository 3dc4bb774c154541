// Stand-in for the Unity engine (UnityEngine.UI: Graphic, Image, RawImage, Text, Selectable, Button, Slider,
// Toggle, ScrollRect, layout groups): state only, nothing is drawn or laid out; Button.onClick really calls its
// listeners; Selectable keeps the list of enabled selectables.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField]
        private Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        // Nothing filters raycasts in the stand-in: an active, enabled graphic takes them.
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            return ActiveAndEnabled;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField]
        private Sprite m_Sprite;

        [SerializeField]
        private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        // Clamped to 0..1, as in Unity.
        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField]
        private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField]
        private string m_Text = String.Empty;

        // Never null: setting null or "" stores "", as in Unity.
        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = String.IsNullOrEmpty(value) ? String.Empty : value; }
        }
    }

    public class Selectable : UIBehaviour
    {
        private static List<Selectable> ms_List = new List<Selectable>();

        [SerializeField]
        private bool m_Interactable = true;

        // The enabled selectables. A copy (as in later Unity versions), so callers may enable or disable
        // selectables while they walk it.
        public static List<Selectable> allSelectables
        {
            get
            {
                ms_List.RemoveAll(s => s == null);
                return new List<Selectable>(ms_List);
            }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            ms_List.Add(this);
        }

        protected override void OnDisable()
        {
            ms_List.Remove(this);
            base.OnDisable();
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
        }
    }

    public class Slider : Selectable
    {
        [SerializeField]
        private float m_MinValue = 0f;

        [SerializeField]
        private float m_MaxValue = 1f;

        [SerializeField]
        private float m_Value;

        // Setting clamps to m_MinValue..m_MaxValue.
        public virtual float value
        {
            get { return m_Value; }
            set { Set(value); }
        }

        /// <summary>
        /// Unlike Unity's Slider, which also invokes onValueChanged when the value changes and
        /// rounds it when wholeNumbers is set, this stub only clamps and stores the value, and it
        /// has no event to fire.
        /// </summary>
        private void Set(float input)
        {
            float newValue = input;
            if (newValue < m_MinValue)
                newValue = m_MinValue;
            else if (newValue > m_MaxValue)
                newValue = m_MaxValue;
            if (m_Value == newValue)
                return;
            m_Value = newValue;
        }
    }

    public class Toggle : Selectable
    {
        [SerializeField]
        private bool m_IsOn;

        public bool isOn
        {
            get { return m_IsOn; }
            // Setting only stores the flag here; in Unity the setter also invokes onValueChanged
            // on a change and, through the toggle's group, switches the other toggles off.
            set { m_IsOn = value; }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType
        {
            Unrestricted = 0,
            Elastic = 1,
            Clamped = 2
        }

        [SerializeField]
        private MovementType m_MovementType = MovementType.Elastic;

        // The scroll position, held as set (no content to measure): 0..1 per axis, y = 1 is the top.
        [SerializeField]
        private Vector2 m_NormalizedPosition;

        public MovementType movementType
        {
            get { return m_MovementType; }
            set { m_MovementType = value; }
        }

        public Vector2 normalizedPosition
        {
            get { return m_NormalizedPosition; }
            set { m_NormalizedPosition = value; }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_NormalizedPosition.x; }
            set { m_NormalizedPosition = new Vector2(value, m_NormalizedPosition.y); }
        }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField]
        private float m_Spacing;

        /// <summary>
        /// Read-only in this stub, while Unity's spacing also has a setter.
        /// </summary>
        public float spacing
        {
            get { return m_Spacing; }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
