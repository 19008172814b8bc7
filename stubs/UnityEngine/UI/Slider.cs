// Stand-in for UnityEngine.UI.Slider: a clamped value whose changes (from code too) fire onValueChanged; left/right steps it.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [System.Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue = 0f;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;

        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; Set(m_Value); }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; Set(m_Value); }
        }

        public bool wholeNumbers
        {
            get { return m_WholeNumbers; }
            set { m_WholeNumbers = value; Set(m_Value); }
        }

        public virtual float value
        {
            get { return m_WholeNumbers ? (float)System.Math.Round(m_Value) : m_Value; }
            set { Set(value); }
        }

        private float stepSize
        {
            get { return m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f; }
        }

        private void Set(float input)
        {
            float newValue = System.Math.Clamp(input, System.Math.Min(m_MinValue, m_MaxValue), System.Math.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers) newValue = (float)System.Math.Round(newValue);
            if (m_Value == newValue) return;
            m_Value = newValue;
            onValueChanged.Invoke(newValue);
        }

        /// <summary>Left and right step the value (automatic navigation leaves a horizontal slider on those); up and down navigate.</summary>
        public override void OnMove(AxisEventData eventData)
        {
            // Unlike Unity, which steps only when FindSelectableOnLeft or FindSelectableOnRight
            // finds nothing, this always steps, and up and down never step since there is no
            // vertical or reversed direction.
            if (IsActive() && IsInteractable() && (eventData.moveDir == MoveDirection.Left || eventData.moveDir == MoveDirection.Right))
            {
                Set(value + (eventData.moveDir == MoveDirection.Left ? -stepSize : stepSize));
                return;
            }
            base.OnMove(eventData);
        }
    }
}
