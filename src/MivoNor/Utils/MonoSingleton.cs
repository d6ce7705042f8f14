using UnityEngine;

namespace MivoNor.Utils
{
    /// <summary>
    /// One instance per type, registered in Awake; Instance stays null while there is none and is
    /// never created on demand. A second instance destroys its game object.
    /// </summary>
    public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
    {
        public static T Instance { get; private set; }

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = (T)this;
            Init();
        }

        /// <summary>
        /// Runs once, from Awake of the instance that is kept.
        /// </summary>
        protected virtual void Init()
        {
        }
    }
}
