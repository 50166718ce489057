/*
 * A ScrollRect that moves only when the ContentManager found among its children allows dragging.
 * Each drag and scroll event is passed to that manager first and then to the normal scroll
 * handling.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollRectEx : ScrollRect {

    ContentManager contentManager;

    protected override void Awake() {

        base.Awake();

        contentManager = GetComponentInChildren<ContentManager>();
    }

    public override void OnBeginDrag(PointerEventData eventData) {

        // When dragging isn't allowed, the event is marked used and the base ScrollRect never sees
        // it, so the content stays put.
        if (contentManager.DragAllowed) {

            contentManager.OnBeginDrag(eventData);
            base.OnBeginDrag(eventData);
        } else {
            eventData.Use();
        }
    }

    public override void OnEndDrag(PointerEventData eventData) {

        if (contentManager.DragAllowed) {

            contentManager.OnEndDrag(eventData);

            base.OnEndDrag(eventData);
        } else {

            eventData.Use();
        }
    }

    public override void OnScroll(PointerEventData eventData) {

        if (contentManager.DragAllowed) {

            contentManager.OnScroll(eventData);

            base.OnScroll(eventData);
        }
        else {
            eventData.Use();
        }
    }

    public override void OnDrag(PointerEventData eventData) {

        if (contentManager.DragAllowed) {
            contentManager.OnDrag(eventData);

            base.OnDrag(eventData);
        } else {
            eventData.Use();
        }
    }
}
