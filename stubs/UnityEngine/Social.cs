// Stand-in for the Unity engine (UnityEngine.Social, UnityEngine.SocialPlatforms.ILocalUser): there is no
// platform sign-in service here, so the local user stays signed out and Authenticate calls back false.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        string id { get; }
        void Authenticate(Action<bool> callback);
    }

    class LocalUser : ILocalUser
    {
        public string id { get { return "0"; } }

        public void Authenticate(Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        static readonly ILocalUser ms_LocalUser = new LocalUser();

        public static ILocalUser localUser { get { return ms_LocalUser; } }
    }
}
