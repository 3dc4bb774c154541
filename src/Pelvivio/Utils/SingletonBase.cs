/*
 * Lightweight singleton: each subclass constructor overwrites the static slot for its T, Instance
 * returns the latest, and Destroy just empties it.
 */
using UnityEngine;


namespace Pelvivio.Utils
{
    public class SingletonBase
    {

    }

    public abstract class Singleton<T> : SingletonBase where T : SingletonBase
    {
        private static T _instance;

        protected Singleton()
        {
            // Null when this object is not a T.
            _instance = this as T;
        }

        public static T Instance
        {
            get { return _instance; }
        }

		public static void Destroy()
		{
			_instance	= null;
		}
    }
}
