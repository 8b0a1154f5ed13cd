/*
 * Parses a top-level JSON array by wrapping it in an object with an "array" field, because Unity's
 * JsonUtility only deserializes objects.
 */
namespace IXBERO.Promo
{
    using UnityEngine;

    public class JsonHelper
    {
        [System.Serializable]
        private class Wrapper<T>
        {
            public T[] array;
        }
    
        public static T[] getJsonArray<T>(string json)
        {
            string newJson = "{ \"array\": " + json + "}";
            Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(newJson);
            return wrapper.array;
        }

    }
}
