// Stand-in for TextMeshPro (TMPro): text views that hold their text and colour.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;
    }
}

namespace TMPro
{
    public class TMP_InputField : MonoBehaviour
    {
        public UnityEngine.Events.UnityEvent<string> onSubmit = new();
    }
}
