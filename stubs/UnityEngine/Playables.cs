// Stand-in for the Unity engine: Playables basics (Playable handle, notifications, PlayableAsset).
namespace UnityEngine.Playables
{
    public struct Playable
    {
    }

    public interface INotification
    {
    }

    public interface INotificationReceiver
    {
        void OnNotify(Playable origin, INotification notification, object context);
    }

    public abstract class PlayableAsset : ScriptableObject
    {
    }
}
