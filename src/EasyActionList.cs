/*
 * Serializable reorderable array of EasyAction keys, used as a timeline's key list.
 */
using System;
using Malee;
using UnityEngine;

[Serializable]
public class EasyActionList : ReorderableArray<EasyAction>
{
}
