// Stand-in for TMPro.TMP_Text: text, maxVisibleCharacters, and a textInfo rebuilt from the text without its rich-text tags.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex s_Tag = new Regex("</?[A-Za-z#][^<>]*>");

        [SerializeField] protected string m_text = "";
        [SerializeField] protected int m_maxVisibleCharacters = 99999;
        [System.NonSerialized] private TMP_TextInfo m_textInfo;
        [System.NonSerialized] private string m_parsedText;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }

        public int maxVisibleCharacters
        {
            get { return m_maxVisibleCharacters; }
            set { m_maxVisibleCharacters = value; }
        }

        /// <summary>Every character of the text (spaces included) once tags such as &lt;color=#87CEFA&gt; are removed.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_textInfo == null || m_parsedText != m_text)
                {
                    string shown = s_Tag.Replace(m_text, "");
                    m_textInfo = new TMP_TextInfo { characterCount = shown.Length, characterInfo = new TMP_CharacterInfo[shown.Length] };
                    for (int i = 0; i < shown.Length; i++) m_textInfo.characterInfo[i].character = shown[i];
                    m_parsedText = m_text;
                }
                return m_textInfo;
            }
        }
    }
}
