/*
 * Shows which Facebook friends have already given the player a key for the current level's gate.
 * Awake hides the three friend images and shows each slot's default sprite. Then, for each of the
 * first KEYS_REQUIRED_PER_GATE key entries that match a known friend, it switches that slot to the
 * friend's image and keeps an FBUserImageProvider for it. OnDestroy destroys those providers.
 */
using System.Collections.Generic;
using Pelvivio;
using static PelvivioFacebook;
using UnityEngine;
using UnityEngine.UI;
using UserModelActions;

/// <summary>
/// Script used by the bribe police screen which encourages you to post on Facebook for a key or wait for a key.
/// </summary>
public class BribePoliceWithFriendsScreen : MonoBehaviour {

    public RawImage m_FriendImage1;
    public RawImage m_FriendImage2;
    public RawImage m_FriendImage3;
    /// <summary>
    /// This is built in Awake with KEYS_REQUIRED_PER_GATE slots, and the three fixed assignments
    /// there rely on that constant being 3.
    /// </summary>
    private RawImage[] m_FriendImages = null;
    
    List<FBUserImageProvider> m_FBUserImageProviders;

    private void OnDestroy()
    {
        foreach (var userImageProvider in m_FBUserImageProviders)
        {
            userImageProvider.Destroy();
        }
    }

    private void Awake() {
        // The list is created before the gate lookup, so OnDestroy can iterate it even when the
        // current level has no gate entry.
        m_FBUserImageProviders = new List<FBUserImageProvider>(ProvideGateKey.KEYS_REQUIRED_PER_GATE);

	    GateInfo curgateinfo = null;
	    if (Configure.LevelNumberToGateInfo.TryGetValue(Player.CurrentLevel.LevelNumber, out curgateinfo))
	    {
		    m_FriendImages = new RawImage[ProvideGateKey.KEYS_REQUIRED_PER_GATE];
		    m_FriendImages[0] = m_FriendImage1;
		    m_FriendImages[1] = m_FriendImage2;
		    m_FriendImages[2] = m_FriendImage3;
		    m_FriendImages[0].gameObject.SetActive(false);
		    m_FriendImages[1].gameObject.SetActive(false);
		    m_FriendImages[2].gameObject.SetActive(false);


		    m_FriendImages[0].gameObject.transform.parent.FindChild("sprite_default").gameObject.SetActive(true);
		    m_FriendImages[1].gameObject.transform.parent.FindChild("sprite_default").gameObject.SetActive(true);
		    m_FriendImages[2].gameObject.transform.parent.FindChild("sprite_default").gameObject.SetActive(true);

		    List<string> playersFriendsWhoPaid = Player.GetKeysForGate(curgateinfo);
	
		    // The loop stops at the smaller of the slot count and the number of keys given; for
		    // example, 5 keys fill 3 slots, and 1 key fills slot 0 and leaves two default sprites.
		    for (int friendCount = 0; friendCount < ProvideGateKey.KEYS_REQUIRED_PER_GATE && friendCount < playersFriendsWhoPaid.Count;
			    ++friendCount)
		    {
			    FBUserData userData = PelvivioFacebook.FindFriend(playersFriendsWhoPaid[friendCount]);
			    // A key id that FindFriend does not resolve leaves its slot on the default sprite,
			    // so slot position follows key order rather than the number of friends found.
			    if (userData != null)
			    {
				    m_FriendImages[friendCount].gameObject.SetActive(true);
				    m_FriendImages[friendCount].gameObject.transform.parent.FindChild("sprite_default").
					    gameObject.SetActive(false);
				    var userImageProvider = new FBUserImageProvider(m_FriendImages[friendCount], userData);
				    m_FBUserImageProviders.Add(userImageProvider);
			    }
		    }
	    }
	}
}
