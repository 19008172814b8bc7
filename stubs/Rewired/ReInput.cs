// Stand-in for the Rewired input library: the static entry point to players and controllers.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        const int SystemPlayerId = 9999999;

        static PlayerHelper playerHelper;
        static ControllerHelper controllerHelper;

        static ReInput()
        {
            EngineLoop.Resetting += () =>
            {
                playerHelper = null;
                controllerHelper = null;
            };
        }

        public static PlayerHelper players => playerHelper ??= new PlayerHelper();

        public static ControllerHelper controllers => controllerHelper ??= new ControllerHelper();

        public sealed class PlayerHelper
        {
            readonly List<Player> players = new List<Player> { new Player(0, "Player0"), new Player(1, "Player1") };
            readonly Player system = new Player(SystemPlayerId, "System");

            // Player 0 starts with the keyboard and the mouse, player 1 with one joystick.
            internal PlayerHelper()
            {
                players[0].controllers.AddController(controllers.Keyboard);
                players[0].controllers.AddController(controllers.Mouse);
                players[1].controllers.AddController(new Joystick(0));
            }

            public IList<Player> Players => players.AsReadOnly();
            internal IList<Player> AllPlayers => new List<Player>(players) { system }.AsReadOnly();

            /// <summary>Returns null for an unknown id.</summary>
            public Player GetPlayer(int playerId)
            {
                if (playerId == SystemPlayerId)
                    return system;
                return playerId >= 0 && playerId < players.Count ? players[playerId] : null;
            }

            public Player GetSystemPlayer() => system;
        }

        public sealed class ControllerHelper
        {
            public Keyboard Keyboard { get; } = new Keyboard();
            public Mouse Mouse { get; } = new Mouse();

            /// <summary>Any button of any player (the system player too) is held this frame.</summary>
            public bool GetAnyButton() => Any(false);

            /// <summary>Any button of any player went down this frame.</summary>
            public bool GetAnyButtonDown() => Any(true);

            static bool Any(bool down)
            {
                foreach (Player p in players.AllPlayers)
                    if (p.AnyButton(down))
                        return true;
                return false;
            }
        }
    }
}
