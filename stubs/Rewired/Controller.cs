// Stand-in for the Rewired input library: a controller (keyboard, mouse or joystick) a player may own.
namespace Rewired
{
    public class Controller
    {
        public Controller(ControllerType type, int id, string name)
        {
            this.type = type;
            this.id = id;
            this.name = name;
        }

        public ControllerType type { get; }
        public int id { get; }
        public string name { get; }

        public override string ToString() => name;
    }

    public sealed class Keyboard : Controller
    {
        public Keyboard() : base(ControllerType.Keyboard, 0, "Keyboard") { }
    }

    public sealed class Joystick : Controller
    {
        public Joystick(int id) : base(ControllerType.Joystick, id, "Joystick " + (id + 1)) { }
    }
}
