// Stand-in for UnityEngine.LayerMask: a bit mask of layers, and the project's layer-name table.
namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>The project's layers (the physics layers of the game's project settings).</summary>
        static readonly string[] names = new string[32];

        static LayerMask()
        {
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            names[8] = "Player";
            names[9] = "PlayerInvincible";
            names[10] = "Enemy";
            names[11] = "Dead";
            names[12] = "ProjectileWall";
            names[13] = "Spawner";
        }

        int mask;

        public int value { get => mask; set => mask = value; }

        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int bits) => new LayerMask { mask = bits };

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < names.Length; i++)
                if (names[i] != null && names[i] == layerName) return i;
            return -1;
        }

        public static string LayerToName(int layer) => layer >= 0 && layer < names.Length ? names[layer] ?? "" : "";

        /// <summary>Stand-in extra for host and tests: the mask of the named layers.</summary>
        public static int GetMask(params string[] layerNames)
        {
            int bits = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) bits |= 1 << layer;
            }
            return bits;
        }
    }
}
