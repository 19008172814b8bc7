// Stand-in for TMPro.TMP_TextInfo: the characters of a text with its rich-text tags removed.
namespace TMPro
{
    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
    }
}
