// Stand-in for the Unity engine (UnityEngine.EventSystems.UIBehaviour): the base of the UI components, whose
// lifecycle messages are protected virtual so that the UI classes and the game's subclasses can override them.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }
    }
}
