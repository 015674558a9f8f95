using UnityEngine;

namespace LorbeRel
{
    public static class GameObjectTool
    {
        /// <summary>
        /// Creates a new GameObject named after T carrying a T, and returns that component.
        /// </summary>
        public static T CreateWithComponent<T>() where T : Component
        {
            return new GameObject(typeof(T).Name).AddComponent<T>();
        }
    }
}
