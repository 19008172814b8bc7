// Stand-in for the Rewired input library: the kinds of controller.
namespace Rewired
{
    public enum ControllerType
    {
        Keyboard,
        Mouse,
        Joystick,
        Custom
    }
}
