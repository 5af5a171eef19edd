// Stand-in for Mirror, the networking library: only the local player, which the host sets.
namespace Mirror
{
    public class NetworkIdentity : UnityEngine.MonoBehaviour { }
    public class NetworkBehaviour : UnityEngine.MonoBehaviour
    {
        public bool isLocalPlayer { get { return NetworkClient.localPlayer && NetworkClient.localPlayer.gameObject == gameObject; } }
    }
    public static class NetworkClient { public static NetworkIdentity localPlayer; }
}
