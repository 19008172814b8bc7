// Stand-in for the Rewired input library: a player's actions (buttons and axes by name), set by the host and tests.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public sealed class Player
    {
        // A button is held from frame `down` through frame `up`, both inclusive.
        struct Hold
        {
            public int down;
            public int up;
        }

        readonly Dictionary<string, Hold> buttons = new Dictionary<string, Hold>();
        readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        internal Player(int id, string name)
        {
            this.id = id;
            this.name = name;
            controllers = new ControllerHelper();
        }

        public int id { get; }
        public string name { get; }
        public ControllerHelper controllers { get; }

        public bool GetButton(string actionName)
        {
            int frame = Time.frameCount;
            return buttons.TryGetValue(actionName, out Hold h) && h.down <= frame && frame <= h.up;
        }

        public bool GetButtonDown(string actionName)
            => buttons.TryGetValue(actionName, out Hold h) && h.down == Time.frameCount && h.up >= h.down;

        public float GetAxis(string actionName) => axes.TryGetValue(actionName, out float v) ? v : 0f;

        /// <summary>Stand-in extra: the button is held during the next frame only.</summary>
        public void Press(string actionName, Controller controller = null)
        {
            int next = Time.frameCount + 1;
            buttons[actionName] = new Hold { down = next, up = next };
            controllers.Touch(controller);
        }

        /// <summary>Stand-in extra: holds the button from the next frame until released (released: not held from the next frame on).</summary>
        public void SetButton(string actionName, bool held, Controller controller = null)
        {
            bool isHeld = buttons.TryGetValue(actionName, out Hold h) && h.up == int.MaxValue;
            if (held && !isHeld)
                buttons[actionName] = new Hold { down = Time.frameCount + 1, up = int.MaxValue };
            else if (!held && isHeld)
                buttons[actionName] = new Hold { down = h.down, up = Time.frameCount };
            if (held)
                controllers.Touch(controller);
        }

        /// <summary>Stand-in extra: GetAxis returns this value until changed.</summary>
        public void SetAxis(string actionName, float value, Controller controller = null)
        {
            axes[actionName] = value;
            if (value != 0f)
                controllers.Touch(controller);
        }

        internal bool AnyButton(bool down)
        {
            foreach (string action in buttons.Keys)
                if (down ? GetButtonDown(action) : GetButton(action))
                    return true;
            return false;
        }

        public override string ToString() => name;

        public sealed class ControllerHelper
        {
            readonly List<Controller> assigned = new List<Controller>();
            Controller lastActive;

            public bool hasKeyboard => assigned.Contains(ReInput.controllers.Keyboard);
            public bool hasMouse => assigned.Contains(ReInput.controllers.Mouse);
            public Keyboard Keyboard => ReInput.controllers.Keyboard;
            /// <summary>The system mouse, reachable from every player whether or not assigned.</summary>
            public Mouse Mouse => ReInput.controllers.Mouse;

            public Controller GetLastActiveController() => lastActive ?? (assigned.Count > 0 ? assigned[0] : null);

            /// <summary>Stand-in extra: assigns a controller to this player.</summary>
            public void AddController(Controller controller)
            {
                if (!assigned.Contains(controller))
                    assigned.Add(controller);
            }

            /// <summary>Stand-in extra: unassigns every controller.</summary>
            public void ClearControllers()
            {
                assigned.Clear();
                lastActive = null;
            }

            // Input attributed to a controller makes it the last active one (default: the current last active).
            internal void Touch(Controller controller)
            {
                if (controller != null)
                    lastActive = controller;
            }
        }
    }
}
