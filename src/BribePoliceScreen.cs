/*
 * Offers the player a paid gate key. Awake caches the "gate_key" product and shows its price.
 * Update recolours that price each frame by whether the player can afford it. Bribe either buys
 * the key and unlocks the current level's gate, or opens the shop on its gold tab. Update and
 * Bribe both check the product cached in Awake.
 */
using Pelvivio;
using UnityEngine;
using UserModelActions;
using UnityEngine.UI;

/// <summary>
/// Script that represents the Bribe police screen.
/// As the player has not been approved to bribe, they are asking for special permission to bribe.
/// If the player accepts, they will pay an outrageous amount of gold. 
/// </summary>
public class BribePoliceScreen : MonoBehaviour 
{
	public PelvivioGUIText m_GUIBribeAmount = null;
	public Button m_GUIBribeButton = null;
    public GameObject m_ShopScreen = null;
    public GameObject m_UnlockAnimator = null;

    private ProductSpecification m_GateKeyProduct;
	
	private void Awake() {
        m_GateKeyProduct = Configure.Products["gate_key"];
        m_GUIBribeAmount.text = m_GateKeyProduct.Price.ToString();
	}
	
    private void Update()
    {
        // White when the player can afford the key and red when not; it is re-checked every frame
        // so the colour follows balance changes while the screen is open.
        m_GUIBribeAmount.color = Player.CanAfford(m_GateKeyProduct) ? Color.white : Color.red;
    }

	public void Bribe() 
    {		
	    if(Player.CanAfford(m_GateKeyProduct))
        {
            Player.BuyProduct(m_GateKeyProduct);

            GateInfo curgateinfo = null;
            if (Configure.LevelNumberToGateInfo.TryGetValue(Player.CurrentLevel.LevelNumber, out curgateinfo))
            {
                // A PAID key fills every remaining key slot for the gate in ProvideGateKey.Modify,
                // so one bribe completes the gate.
                Player.ApplyUserUpdateAction(new ProvideGateKey(curgateinfo.GateNumber, ProvideGateKey.PAID));

                Animator gateanim = m_UnlockAnimator.GetComponent<Animator>();
                if (gateanim != null)
                {
                    gateanim.Play("gate_unlock");
                    AudioController.PlaySound("gate_cleared", SoundLoopType.Once, 1.0f);
                }

                // This hides the sibling "backdrop_black" under the same parent and then this
                // screen; FindChild expects that sibling to exist.
                transform.parent.FindChild("backdrop_black").gameObject.SetActive(false);
                gameObject.SetActive(false);
            }
        }
        else
        {
            // When the key is unaffordable, the shop opens on its gold tab only if both the shop
            // object and its ShopScreen component are present.
            if (m_ShopScreen != null)
            {
                ShopScreen shop = m_ShopScreen.GetComponent<ShopScreen>();
                if (shop != null)
                {
                    m_ShopScreen.SetActive(true);
                    shop.ClickTabGold();
                }
            }
        }
	}  
}
