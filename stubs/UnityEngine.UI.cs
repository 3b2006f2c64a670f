// Stand-in for UnityEngine.UI (Slider, Image) and UnityEngine.UIElements (StyleSheet). Not
// Unity's code: they hold their values; nothing is drawn.
namespace UnityEngine.UI
{
    public class Slider : MonoBehaviour
    {
        public float minValue, maxValue = 1f;
        float _value;

        /// <summary>Kept within minValue..maxValue.</summary>
        public float value
        {
            get => _value;
            set => _value = Mathf.Clamp(value, minValue, maxValue);
        }
    }

    public class Image : MonoBehaviour
    {
        public Color color = new Color(1, 1, 1, 1);
    }
}

namespace UnityEngine.UIElements
{
    public class StyleSheet : Object { }
}
