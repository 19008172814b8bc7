// Stand-in for Rewired.Integration.UnityUI.RewiredStandaloneInputModule: turns players 0 and 1's UI actions into submit, cancel and move events.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Rewired.Integration.UnityUI
{
    /// <summary>
    /// Run by its EventSystem each frame, whatever the time scale. "UISubmit"/"UICancel" down send submit/cancel
    /// to the selected object; "UIHorizontal"/"UIVertical" past ±0.5 send a move (a slider steps, other
    /// selectables navigate), repeated after 0.5 s held and then every 0.1 s of unscaled time. With nothing
    /// (active) selected, the first move selects the first active, interactable selectable.
    /// </summary>
    public class RewiredStandaloneInputModule : BaseInputModule
    {
        private const float RepeatDelay = 0.5f;
        private const float RepeatInterval = 0.1f;
        /// <summary>
        /// Fixed to players 0 and 1 and to fixed action names in this stub, unlike the real module,
        /// which takes its player ids and action names from its inspector settings.
        /// </summary>
        private static readonly int[] PlayerIds = { 0, 1 };

        [System.NonSerialized] private MoveDirection m_HeldDirection = MoveDirection.None;
        [System.NonSerialized] private float m_NextMoveTime;

        /// <summary>
        /// Only the UI axes and buttons are read here; unlike the real module, which works like
        /// Unity's StandaloneInputModule, this stub raises no pointer (mouse or touch) events.
        /// </summary>
        public override void Process()
        {
            float horizontal = 0f, vertical = 0f;
            bool submit = false, cancel = false;
            foreach (int id in PlayerIds)
            {
                Player player = ReInput.players.GetPlayer(id);
                horizontal = Stronger(horizontal, player.GetAxis("UIHorizontal"));
                vertical = Stronger(vertical, player.GetAxis("UIVertical"));
                submit |= player.GetButtonDown("UISubmit");
                cancel |= player.GetButtonDown("UICancel");
            }

            ProcessMove(horizontal, vertical);

            GameObject selected = eventSystem.currentSelectedGameObject;
            if (selected == null || !selected.activeInHierarchy) return;
            BaseEventData eventData = new BaseEventData(eventSystem);
            if (submit) EventSystem.Execute<ISubmitHandler>(selected, handler => handler.OnSubmit(eventData));
            if (cancel) EventSystem.Execute<ICancelHandler>(selected, handler => handler.OnCancel(eventData));
        }

        private void ProcessMove(float horizontal, float vertical)
        {
            MoveDirection direction = MoveDirection.None;
            if (System.Math.Abs(horizontal) >= 0.5f || System.Math.Abs(vertical) >= 0.5f)
            {
                if (System.Math.Abs(horizontal) > System.Math.Abs(vertical)) direction = horizontal > 0f ? MoveDirection.Right : MoveDirection.Left;
                else direction = vertical > 0f ? MoveDirection.Up : MoveDirection.Down;
            }
            if (direction == MoveDirection.None)
            {
                m_HeldDirection = MoveDirection.None;
                return;
            }

            float now = Time.unscaledTime;
            bool repeat = direction == m_HeldDirection;
            if (repeat && now + 0.0001f < m_NextMoveTime) return;
            m_NextMoveTime = now + (repeat ? RepeatInterval : RepeatDelay);
            m_HeldDirection = direction;

            GameObject selected = eventSystem.currentSelectedGameObject;
            if (selected == null || !selected.activeInHierarchy)
            {
                foreach (Selectable selectable in Selectable.allSelectablesArray)
                {
                    if (selectable != null && selectable.IsActive() && selectable.IsInteractable())
                    {
                        eventSystem.SetSelectedGameObject(selectable.gameObject);
                        break;
                    }
                }
                return;
            }
            AxisEventData eventData = new AxisEventData(eventSystem) { moveDir = direction };
            EventSystem.Execute<IMoveHandler>(selected, handler => handler.OnMove(eventData));
        }

        private static float Stronger(float a, float b)
        {
            return System.Math.Abs(b) > System.Math.Abs(a) ? b : a;
        }
    }
}
