// Stand-in for TMPro.TMP_CharacterInfo: one laid-out character.
namespace TMPro
{
    public struct TMP_CharacterInfo
    {
        public char character;
    }
}
