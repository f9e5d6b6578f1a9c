// Stand-in for UnityEngine.EventSystems.EventSystem: the scene's current event system (the
// first one enabled) and its input modules; selecting an object has no effect here. It does no
// raycasting; the host program delivers clicks to the UI itself (see IPointerClickHandler).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        readonly List<StandaloneInputModule> modules = new List<StandaloneInputModule>();

        public static EventSystem current { get { return systems.Count > 0 ? systems[0] : null; } }

        void OnEnable()
        {
            systems.Add(this);
            UpdateModules();
        }

        void OnDisable() { systems.Remove(this); }

        public void UpdateModules()
        {
            GetComponents(modules);
            modules.RemoveAll(m => !m.isActiveAndEnabled);
        }

        public void SetSelectedGameObject(GameObject selected) { }
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) { }
    }
}
