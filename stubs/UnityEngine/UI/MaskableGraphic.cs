// Stand-in for UnityEngine.UI.MaskableGraphic: the base of Image, Text and TMP text.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic { }
}
