// Stand-in for the StarterAssets first-person controller: its instance and input switch, and no movement.
namespace StarterAssets
{
    public class FirstPersonController : UnityEngine.MonoBehaviour
    {
        public static FirstPersonController Instance;
        public bool allowPlayerInput = true;
        private void Awake() { Instance = this; }
    }
}
