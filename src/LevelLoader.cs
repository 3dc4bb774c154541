using UnityEngine;
using Pelvivio.Utils;

/// <summary>
/// Registers this object as a scene with the SceneManager while it is enabled.
/// </summary>
public class LevelLoader : MonoBehaviour 
{
    public bool DeactivateOnRegistration;

    void OnEnable()
    {
        Singleton<SceneManager>.Instance.RegisterScene(gameObject);
        // Deactivating here triggers OnDisable, which deregisters the object again right away.
        if (DeactivateOnRegistration) gameObject.SetActive(false);
    }

    void OnDisable()
    {
        Singleton<SceneManager>.Instance.DeRegisterScene(gameObject);
    }
}
