/*
 * Spawns a choice group view from a named pool under its container, copies the container's group
 * id onto it, registers it with the container, and sets its top padding to 30 when GameState
 * reports the id as a story output tag and to 10 otherwise.
 */
using Assets.Source.Common;
using UnityEngine;

public static class ChoiceGroupFactory
{
    public static ChoiceGroupView Make(ChoiceGroupContainerView ccv, string choiceGroupPoolName)
    {
        var cgv = Make(choiceGroupPoolName, ccv.transform);
        cgv.choiceGroupId = ccv.choiceGroupId;
        ccv.SetGroupView(cgv);
        if (!GameState.IsStoryOutputTag(cgv.choiceGroupId))
            cgv.layoutGroup.padding.top = 10;
        else
            cgv.layoutGroup.padding.top = 30;
        return cgv;
    }

    private static ChoiceGroupView Make(string poolName, Transform parent)
    {
        return Pools.Instance.GetPool(poolName).Spawn<ChoiceGroupView>(parent);
    }
}
