/*
 * Spawns one choice view from a pool whose name joins the layout name and a prefab name chosen by
 * choice type, e.g. layout "Main" with the standard type uses pool "Main_StandardChoice". The view
 * is placed at a given sibling index and laid out with its text; debug choices get a 1-based
 * number in front, so index 0 reads "1: …".
 */
using System;
using Ink.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class ChoiceViewFactory
{
    public class MissingPoolException : Exception
    {
    }

    public static ChoiceView Make(string layoutName, Choice choice, string choiceText,
        Transform parentTransform, int childIndex, ChoiceGroupView.ChoiceViewType type)
    {
        var cv = Pools.Instance
            .GetPool(GetPoolName(layoutName, type))
            .Spawn<ChoiceView>(parentTransform);
        cv.transform.SetSiblingIndex(childIndex);
        cv.LayoutText(choice, type == ChoiceGroupView.ChoiceViewType.debug
            ? (1 + choice.index) + ": " + choiceText
            : choiceText);
        return cv;
    }

    private static string GetPoolName(string layoutName, ChoiceGroupView.ChoiceViewType choiceType)
    {
        string prefabName;
        switch (choiceType)
        {
            case ChoiceGroupView.ChoiceViewType.debug:
                prefabName = "DebugChoice";
                break;
            case ChoiceGroupView.ChoiceViewType.inventory:
                prefabName = "IconChoice";
                break;
            case ChoiceGroupView.ChoiceViewType.small:
                prefabName = "SmallChoice";
                break;
            case ChoiceGroupView.ChoiceViewType.standard:
                prefabName = "StandardChoice";
                break;
            case ChoiceGroupView.ChoiceViewType.zoomin:
            case ChoiceGroupView.ChoiceViewType.zoomout:
                prefabName = "SmallIconChoice";
                break;
            default:
                // A type with no prefab mapping throws before any pool is looked up.
                throw new MissingPoolException();
        }

        return $"{layoutName}_{prefabName}";
    }
}
