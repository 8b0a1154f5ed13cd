/*
 * Finds the first object of type T in the scene when first needed and caches it, searching again
 * whenever the cached object is null or destroyed.
 */
using UnityEngine;

public class MagicalReference<T> where T : UnityEngine.Object
{
    private T   _ref;

    public T reference
    {
        get
        {
            if ( _ref == null )
            {
                _ref = UnityEngine.Object.FindObjectOfType<T>();
            }

            return _ref;
        }
    }
}
