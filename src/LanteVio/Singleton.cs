using UnityEngine;

namespace LanteVio
{
    /// <summary>
    /// The one instance of a scene component, found on demand: also before its Awake and while it is inactive.
    /// </summary>
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Find()
        {
            if (_instance)
            {
                return _instance;
            }
            foreach (var candidate in Resources.FindObjectsOfTypeAll<T>())
            {
                if (candidate.gameObject.scene.IsValid())
                {
                    _instance = candidate;
                    break;
                }
            }
            return _instance;
        }
    }
}
