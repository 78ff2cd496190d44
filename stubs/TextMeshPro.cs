/*
 * Stand-in for TextMeshPro's text label and input field: each only holds its text.
 */
namespace TMPro;

public class TMP_Text : UnityEngine.MonoBehaviour
{
    public string text;
}

public class TMP_InputField : UnityEngine.MonoBehaviour
{
    public string text;

    public void SetTextWithoutNotify(string value) => text = value;
}
