/*
 * Keeps one GameObject named Services, created by Initialize and kept across scene loads, on which
 * service components are added and looked up.
 */
using UnityEngine;

namespace Zenmetor.Services
{
    public class ServicesManager
    {
        public const string GameObjectName = "Services";

        private static GameObject gameObject;

        public static void Initialize()
        {
            gameObject = new GameObject(GameObjectName);
            Object.DontDestroyOnLoad(gameObject);
        }

        public static T AddComponent<T>() where T : Component
        {
            var go = GameObject;
            // Needs Initialize first, because the stored GameObject is used directly.
            return go.AddComponent<T>();
        }

        public static T GetComponent<T>() where T : Component
        {
            var go = GameObject;
            // Returns null before Initialize instead of throwing.
            return go != null
                ? go.GetComponent<T>()
                : default(T);
        }

        private static GameObject GameObject
        {
            get { return gameObject; }
        }
    }
}
