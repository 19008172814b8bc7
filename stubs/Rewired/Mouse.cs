// Stand-in for the Rewired input library: the system mouse, whose position is the engine's mouse position.
using UnityEngine;

namespace Rewired
{
    public sealed class Mouse : Controller
    {
        public Mouse() : base(ControllerType.Mouse, 0, "Mouse") { }

        public Vector2 screenPosition => Input.mousePosition;
    }
}
