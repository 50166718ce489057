/*
 * Exposes a static Instance for each subclass; each Awake makes that component the instance and
 * then calls the overridable Init.
 */
using UnityEngine;

public abstract class MonoSingleton<T>: MonoBehaviour where T: MonoSingleton<T>
{
    protected static T _instance;
    public static T Instance
    {
        get
        {
            return _instance;
        }
    }

    public static bool isInitialized {
      get {
        return _instance != null;
      }
    }

    protected virtual void Awake()
    {
        _instance = (T)this;
        Init();
    }

    public virtual void Init()
    {
    }
}
