using UnityEngine;

/// <summary>
/// Runs in the editor too, so the label shows the date without entering play mode.
/// </summary>
[ExecuteInEditMode]
public class BuildNumber : MonoBehaviour
{
    /// <summary>
    /// Fixed values. They are shown and returned as written and are not updated by this script.
    /// </summary>
    private static string m_BuildDateTime = "2015-05-25T16:45:55";
    private static int m_BuildVersion = 199;

    // Update the visual component based on the current build date and time
    public void Awake()
    {
        // Requires a Text component on the same object. Without one, this throws.
        GetComponent<UnityEngine.UI.Text>().text = "built: " + GetScriptBuildDateTime();
    }

    /// <summary>
    /// Returns the build date of this script.
    /// </summary>
    public static string GetScriptBuildDateTime()
    {
        return m_BuildDateTime;
    }

    /// <summary>
    /// Returns the build version value.
    /// </summary>
    public static int GetBuildVersion()
    {
        return m_BuildVersion;
    }
}
