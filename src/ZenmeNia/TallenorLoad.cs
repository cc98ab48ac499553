using UnityEngine;

namespace ZenmeNia
{
    /// <summary>
    /// Makes objects from prefabs in Resources, found by name. An unknown name is logged and gives
    /// null.
    /// </summary>
    public static class TallenorLoad
    {
        /// <summary>
        /// Non: the copy keeps the prefab's local transform under its new parent.
        /// </summary>
        public enum TransStayOption
        {
            Non,
        }

        public static GameObject Instantiate(string path, Transform parent = null, TransStayOption option = TransStayOption.Non)
        {
            return Create(Resources.Load<GameObject>(path), parent, path);
        }

        public static T Instantiate<T>(string path, Transform parent = null, TransStayOption option = TransStayOption.Non) where T : Component
        {
            GameObject tObject = Instantiate(path, parent, option);
            return tObject == null ? null : tObject.GetComponent<T>();
        }

        public static T Instantiate<T>(GameObject prefab, Transform parent, TransStayOption option = TransStayOption.Non) where T : Component
        {
            GameObject tObject = Create(prefab, parent, typeof(T).Name);
            return tObject == null ? null : tObject.GetComponent<T>();
        }

        /// <summary>
        /// Like Instantiate&lt;T&gt;, but without a prefab a new object with a T is made under parent.
        /// </summary>
        public static T InstantiateOrCreate<T>(string path, Transform parent, TransStayOption option) where T : Component
        {
            GameObject tPrefab = Resources.Load<GameObject>(path);
            if (tPrefab != null)
            {
                return Instantiate<T>(tPrefab, parent, option);
            }

            GameObject tObject = new GameObject(typeof(T).Name);
            if (parent != null)
            {
                tObject.transform.SetParent(parent, false);
            }
            return tObject.AddComponent<T>();
        }

        private static GameObject Create(GameObject prefab, Transform parent, string name)
        {
            if (prefab == null)
            {
                Debug.LogError("TallenorLoad: no prefab " + name);
                return null;
            }
            return parent == null ? Object.Instantiate(prefab) : Object.Instantiate(prefab, parent);
        }
    }
}
