/*
 * One inspector entry pairing the name callers look up with the ObjectPool it refers to.
 */
using System;
using UnityEngine;

[Serializable]
public class PoolDescription
{
    public string name;
    public ObjectPool pool;
}
