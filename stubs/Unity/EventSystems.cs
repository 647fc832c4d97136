// Stands in for the engine's UnityEngine.EventSystems: the event system that keeps the selected
// object, and the event trigger component.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        private static EventSystem s_Current;

        /// <summary>The scene's event system; one is made on its own object when the scene has none.</summary>
        public static EventSystem current
        {
            get
            {
                if (s_Current == null) s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
                return s_Current;
            }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>Selecting an input field raises its select event.</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == currentSelectedGameObject) return;
            currentSelectedGameObject = selected;
            if (selected != null && selected.TryGetComponent(out TMPro.TMP_InputField field)) field.OnSelect();
        }

        private void OnEnable()
        {
            s_Current = this;
        }
    }

    public class EventTrigger : MonoBehaviour { }
}
