// Stand-in for the Unity engine: KeyCode, the keys and mouse buttons (a subset; values are not Unity's).
namespace UnityEngine
{
    public enum KeyCode
    {
        None,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        UpArrow, DownArrow, LeftArrow, RightArrow,
        Space, Return, Escape, LeftControl,
        Mouse0, Mouse1, Mouse2
    }
}
