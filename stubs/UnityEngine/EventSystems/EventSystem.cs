// Stand-in for Unity's EventSystem (UnityEngine.EventSystems) together with the work of its standalone input
// module: the current selection (deselect/select sent on change), and each frame the arrow keys move the
// selection (OnMove to the selected object) and Submit reaches the selected object.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        GameObject selected;
        bool selecting;

        public GameObject currentSelectedGameObject => selected;
        public bool alreadySelecting => selecting;

        protected override void OnEnable()
        {
            if (current == null) current = this;
        }

        protected override void OnDisable()
        {
            if (current == this) current = null;
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            selecting = true;
            if (selected != this.selected)
            {
                ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.deselectHandler);
                this.selected = selected;
                ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
            }
            selecting = false;
        }

        void Update()
        {
            if (current != this || selected == null) return;
            var dir = Input.GetKeyDown(KeyCode.LeftArrow) ? MoveDirection.Left
                : Input.GetKeyDown(KeyCode.RightArrow) ? MoveDirection.Right
                : Input.GetKeyDown(KeyCode.UpArrow) ? MoveDirection.Up
                : Input.GetKeyDown(KeyCode.DownArrow) ? MoveDirection.Down
                : MoveDirection.None;
            if (dir != MoveDirection.None)
                ExecuteEvents.Execute(selected, new AxisEventData(this) { moveDir = dir }, ExecuteEvents.moveHandler);
            // Unity's default input settings put Return and keypad Enter on Submit.
            if (Input.GetButtonDown("Submit") || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                ExecuteEvents.Execute(selected, new BaseEventData(this), ExecuteEvents.submitHandler);
        }
    }
}
