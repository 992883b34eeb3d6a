// Stand-in for the Unity engine's UI components, which can't be had here: only the fields that the
// game's scripts use, and the click that the host passes to a toggle.
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = string.Empty;
    }

    public class InputField : MonoBehaviour
    {
        public string text = string.Empty;
    }

    public class Toggle : MonoBehaviour
    {
        public bool isOn;

        // A disabled toggle takes no clicks.
        public void OnPointerClick()
        {
            if (enabled) { isOn = !isOn; }
        }
    }
}
