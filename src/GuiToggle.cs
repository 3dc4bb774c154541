/*
 * Sets the "gui" scene inactive when this object is enabled and active when it is disabled, and
 * _toggleReverse swaps both states. A missing scene is skipped.
 */
using UnityEngine;

public class GuiToggle : MonoBehaviour
{
    public bool _toggleReverse = false;

    void OnEnable()
    {
        GameObject gui_scene = Pelvivio.Utils.Singleton<SceneManager>.Instance.GetScene("gui");

        if (gui_scene != null)
        {
            gui_scene.SetActive(_toggleReverse);
        }
    }

    void OnDisable()
    {
        GameObject gui_scene = Pelvivio.Utils.Singleton<SceneManager>.Instance.GetScene("gui");

        if (gui_scene != null)
        {
            gui_scene.SetActive(!_toggleReverse);
        }
    }
}
