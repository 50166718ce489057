/*
 * Singleton registry that turns the inspector list of named pools into a dictionary in Init;
 * GetPool depends on Init having run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Pools : MonoSingleton<Pools>
{
    public PoolDescription[] pools;

    public override void Init()
    {
        // ToDictionary throws if two entries share a name.
        poolsDictionary = pools.ToDictionary(p => p.name, p => p.pool);
    }

    private Dictionary<string, ObjectPool> poolsDictionary;

    public ObjectPool GetPool(string name)
    {
        // An unknown name throws KeyNotFoundException; no pool is created on demand.
        return poolsDictionary[name];
    }
}
