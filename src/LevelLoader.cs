using UnityEngine;
using Pelvivio.Utils;

/// <summary>
/// Registers this object as a scene with the SceneManager from when it is first enabled until it is
/// destroyed, so a scene that is hidden stays registered.
/// </summary>
public class LevelLoader : MonoBehaviour 
{
    public bool DeactivateOnRegistration;

    void OnEnable()
    {
        Singleton<SceneManager>.Instance.RegisterScene(gameObject);
        if (DeactivateOnRegistration) gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        Singleton<SceneManager>.Instance.DeRegisterScene(gameObject);
    }
}
