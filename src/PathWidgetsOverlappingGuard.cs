/*
 * Decides which description widgets stay visible by walking them outward from the player along the
 * path. Initialize sorts every widget by path position into a front list. Each
 * UpdatePlayerLocation moves the widgets the player has passed onto the head of a behind list. A
 * greedy pass then shows each widget whose shrunken viewport rectangle misses every rectangle
 * already kept, taking front widgets first, and hides the rest.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Hides widgets overlapping another widgets according to the order along the path
/// </summary>
public class PathWidgetsOverlappingGuard : MonoBehaviour
{
    /// <summary>
    /// Kept in ascending path position, so the widget just ahead of the player is first.
    /// </summary>
    private LinkedList<DescriptionWidget> widgetsInFront;
    /// <summary>
    /// Kept nearest-first as well, meaning descending path position.
    /// </summary>
    private LinkedList<DescriptionWidget> widgetsBehind;

    /// <param name="playerPathPosition">normalized player position along path in range [0,1]</param>
    public void Initialize(IEnumerable<DescriptionWidget> widgets, float playerPathPosition)
    {
        if (!gameObject.activeSelf)
            return;
        
        widgetsInFront = new LinkedList<DescriptionWidget>(widgets.OrderBy(widget => widget.pathPositionNormalized));
        widgetsBehind = new LinkedList<DescriptionWidget>();

        UpdatePlayerLocation(playerPathPosition);
    }

    public void UpdatePlayerLocation(float playerPathPosition)
    {
        if (!gameObject.activeSelf)
            return;

        if (widgetsInFront == null || widgetsBehind == null)
            return;
        
        // The loop re-reads First after each removal and stops at the first widget at or beyond
        // the player. Moving the player backwards never returns widgets to the front list.
        for (LinkedListNode<DescriptionWidget> node = widgetsInFront.First; node != null && node.Value.pathPositionNormalized < playerPathPosition; node = widgetsInFront.First)
        {
            // AddFirst puts the most recently passed widget at the head, which keeps this list
            // ordered from the player outward.
            widgetsBehind.AddFirst(node.Value);
            widgetsInFront.RemoveFirst();
        }
        
        CheckOverlapping();
    }

    void CheckOverlapping()
    {
        // The list is shared by both passes, so widgets behind the player can only appear where no
        // widget ahead of the player was already shown.
        List<Rect> widgetsVisible = new List<Rect>();
        CheckOverlapping(widgetsInFront, widgetsVisible);
        CheckOverlapping(widgetsBehind, widgetsVisible);
    }

    void CheckOverlapping(LinkedList<DescriptionWidget> widgets, List<Rect> widgetsVisible)
    {
        for (LinkedListNode<DescriptionWidget> node = widgets.First; node != null; node = node.Next)
        {
            if (node.Value == null || node.Value.gameObject == null)
                continue;

            Rect visibleRect = node.Value.GetRectangleInViewportSpace();
            // Rect.size keeps the position (min corner) fixed, so the rectangle shrinks toward
            // that corner. For example, 0.2×0.1 becomes 0.18×0.09.
            visibleRect.size *= 0.9f; // make it smaller, so things aren't closer than ~10% of the screen

            bool visible = true;
            foreach (Rect r in widgetsVisible)
            {
                // Zero-size rectangles never block another widget.
                if (r.size != Vector2.zero && visibleRect.Overlaps(r))
                {
                    visible = false;
                    break;
                }
            }

            if (visible)
            {
                node.Value.Show();
                widgetsVisible.Add(visibleRect);
            }
            else
            {
                // A hidden widget's rectangle is not recorded, so it cannot hide widgets further
                // along.
                node.Value.Hide();
            }
        }
    }
}
