/*
 * Sets the camera's replacement shader while the component is enabled and removes it on disable.
 * This also runs in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ReplacementShaderEffect : MonoBehaviour
{
    public Shader replacementShader;
    public string replacementName;

    void OnEnable()
    {
        if (replacementShader != null && replacementName != null)
        {
            GetComponent<Camera>().SetReplacementShader(replacementShader, replacementName);
        }
    }

    void OnDisable()
    {
        GetComponent<Camera>().ResetReplacementShader();
    }
}
