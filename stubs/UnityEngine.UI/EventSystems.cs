// Stand-in for Unity UI's UnityEngine.EventSystems (UIBehaviour, pointer handlers), written from the game's callers.
// No event system runs: a host that stands in for touch calls the handlers itself (Button.OnPointerClick).
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class PointerEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public InputButton button = InputButton.Left;
        public Vector2 position;
        public Vector2 delta;
    }

    // Base of the UI components; Awake/OnEnable/Update etc. come from MonoBehaviour's lifecycle.
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Start() { }
        protected virtual void OnCanvasHierarchyChanged() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }
}
