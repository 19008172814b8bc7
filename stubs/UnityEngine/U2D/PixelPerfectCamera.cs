// Stand-in for UnityEngine.U2D.PixelPerfectCamera: a marker component on the game camera's object.
namespace UnityEngine.U2D
{
    public class PixelPerfectCamera : MonoBehaviour { }
}
