using Pelvivio;
using static PelvivioFacebook;
using UnityEngine;
using UserModelActions;

/// <summary>
/// Script used by the bribe police screen that allows you to bribe for a key with stars.
/// </summary>
public class BribePoliceWithStarsScreen : MonoBehaviour 
{
	/// <summary>
	/// The sound plays even when the current level has no gate. A star key fills every remaining
	/// slot.
	/// </summary>
	public void Bribe()
	{
        GateInfo curgateinfo = null;
        AudioController.PlaySound("gate_cleared", SoundLoopType.Once, 1.0f);
        if (Configure.LevelNumberToGateInfo.TryGetValue(Player.CurrentLevel.LevelNumber, out curgateinfo))
        {
            Player.ApplyUserUpdateAction(new ProvideGateKey(curgateinfo.GateNumber, ProvideGateKey.STAR));
        }

	}  
}
