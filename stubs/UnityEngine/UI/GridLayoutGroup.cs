// Stand-in for UnityEngine.UI.GridLayoutGroup: a layout component with no layout done.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GridLayoutGroup : UIBehaviour { }
}
