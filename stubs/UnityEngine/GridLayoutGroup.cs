// Stand-in for the Unity engine: UI GridLayoutGroup, a marker for the grid that holds buttons (no layout is done).
namespace UnityEngine.UI
{
    public class GridLayoutGroup : Behaviour
    {
    }
}
