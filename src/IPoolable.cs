/*
 * A component of a pooled object: ObjectPool calls OnSpawn when the object is taken from its pool
 * and OnDispose when it is given back.
 */
public interface IPoolable
{
	void OnSpawn();
	void OnDispose();
}
