/*
 * Object pools for UI prefabs. Each pool instantiates poolSize inactive copies under its own
 * transform and tags each one with a PoolElement. Spawn dequeues an element (growing the pool when
 * it is empty), reparents and activates it, and calls OnSpawn on all its IPoolable components. The
 * static Despawn returns every pooled element under a root to its pool, calling OnDispose and
 * resetting its TMP font size to the prefab's, and destroys the root only if it isn't pooled
 * itself.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// Added to every pooled instance; links it to its pool and keeps the isFree flag that stops an
/// element from being queued twice.
/// </summary>
internal class PoolElement : MonoBehaviour, IPoolable
{
    public ObjectPool parentPool;
    public Transform myTransform;
    public int reused;

    public void Despawn()
    {
        ObjectPool.Despawn(myTransform);
    }

    /// <summary>
    /// Runs through the IPoolable loop on despawn: marks the element free and restores the prefab's
    /// font size on any TextMeshProUGUI so a resized label doesn't carry over.
    /// </summary>
    public void OnDispose()
    {
        isFree = true;
        var tmp = GetComponent<TextMeshProUGUI>();
        if (tmp)
        {
            tmp.fontSize = parentPool.fontSize;
        }
    }

    public void OnSpawn()
    {
        reused++;
    }

    public bool isFree = true;
}

public class ObjectPool : MonoBehaviour
{
    public Transform prefab;
    public int poolSize = 10;
    public bool canGrow;
    /// <summary>
    /// Taken from the prefab's TextMeshProUGUI when the pool is initialised; stays 0 if the prefab
    /// has none.
    /// </summary>
    public float fontSize { get; private set; }

    private Transform poolParent;
    private Queue<PoolElement> pool;
    private int numberOfElements;

    
    /// <summary>
    /// Initialises here only if a Spawn before Start hasn't already done it lazily.
    /// </summary>
    private void Start()
    {
        if (pool == null)
        {
            InitPool();
        }
    }

    private void InitPool()
    {
        if (prefab == null)
        {
            throw new InvalidOperationException(string.Format("Pool [{0}] has no prefab assigned",gameObject.name));
        }
        poolParent = transform;
        var tmp = prefab.GetComponent<TextMeshProUGUI>();
        if (tmp)
        {
            fontSize = tmp.fontSize;
        }
        pool = new Queue<PoolElement>(poolSize);
        for (int i = 0; i < poolSize; i++)
        {
            Expand();
        }
    }

    /// <summary>
    /// Each new copy is parented to the pool, numbered in its name, started inactive and queued as
    /// free.
    /// </summary>
    private void Expand()
    {
        var newElement = Instantiate(prefab, poolParent);
        newElement.gameObject.name = newElement.gameObject.name + string.Format(" {0}", ++numberOfElements);
        
        var poolElement = newElement.gameObject.AddComponent<PoolElement>();
        poolElement.isFree = true;
        poolElement.parentPool = this;
        poolElement.myTransform = newElement;
        newElement.gameObject.SetActive(false);
        pool.Enqueue(poolElement);
    }

    private PoolElement GetNextElement()
    {
        if (pool == null)
        {
            InitPool();
        }
        PoolElement poolElement = null;
        int warningsCnt = 0;
        // Unity's null test also treats destroyed objects as null, so a destroyed element is
        // dropped and the next one taken; a warning is logged on every pass after the first.
        while (poolElement == null)
        {
            // An empty queue always grows the pool by one instance.
            if (pool.Count == 0)
            {
                Expand();
            }
            poolElement = pool.Dequeue();
            if (warningsCnt++ > 0)
            {
                Debug.LogWarningFormat("Element in pool [{0}] is null. This shouldn't happen!", this);
            }
        }

        return poolElement;
    }

    public T Spawn<T>(Transform newParent)
    {
        var element = GetNextElement();
        element.isFree = false;
        // worldPositionStays is false, so the element keeps its local position, rotation and scale
        // under the new parent.
        element.myTransform.SetParent(newParent,false);
        element.gameObject.SetActive(true);
        // OnSpawn reaches PoolElement itself (raising reused) as well as any other IPoolable on
        // the object.
        var poolables = element.GetComponents<IPoolable>();
        foreach (var poolable in poolables)
        {
            poolable.OnSpawn();
        }
        return element.GetComponent<T>();
    }
    /// <summary>
    /// Appends to the given list when one is passed, so a caller can reuse a list across calls.
    /// </summary>
    public List<T> Spawn<T>(Transform newParent, int count, List<T> instances = null)
    {
        if (instances == null)
        {
            instances = new List<T>();
        }
        for (int i=0; i < count; i++)
        {
            instances.Add(Spawn<T>(newParent));
        }
        return instances;
    }

    /// <summary>
    /// GetComponentsInChildren includes the root and inactive children, so nested pooled elements
    /// are returned to their pools before a non-pooled root is destroyed and are not destroyed with
    /// it.
    /// </summary>
    public static void Despawn(Transform root)
    {
        PoolElement[] elements = root.GetComponentsInChildren<PoolElement>(true);
        foreach (PoolElement poolElement in elements)
        {
            Despawn(poolElement);
        }

        if (root.GetComponent<PoolElement>() == null)
        {
            Destroy(root.gameObject);
        }
    }

    private static void Despawn(PoolElement element)
    {
        // Elements that are already free or have no owning pool are left as they are, so
        // despawning twice doesn't queue an element twice.
        if (element.isFree)
        {
            return;
        }
        if (element.parentPool == null)
        {
            return;
        }
        var poolables = element.GetComponents<IPoolable>();
        foreach (var poolable in poolables)
        {
            // OnDispose runs before deactivation and reparenting; PoolElement's handler sets
            // isFree here.
            poolable.OnDispose();
        }
        element.gameObject.SetActive(false);
        element.transform.SetParent(element.parentPool.poolParent,false);
        element.parentPool.pool.Enqueue(element);
    }
}
