/*
 * Offers the "premium_bomb" product. Awake writes its price once, and each enable hides the
 * out-of-gold panel, colours the price red when it is unaffordable and plays a sound. Buying
 * spends the product, sends "powerbomb" and closes the panel; if the player can't afford it, a
 * refusal sound plays and the out-of-gold panel is shown while this panel stays open.
 */
using UnityEngine;

public class PremiumBombPanel : MonoBehaviour
{
    private ProductSpecification m_ProdBomb;

	void Awake()
	{
        m_ProdBomb = Configure.Products["premium_bomb"];
        transform.FindChild("premium_price/text_premium_price").GetComponent<PelvivioGUIText>().text = m_ProdBomb.Price.ToString();
    }
	
	void OnEnable()
	{
		// m_OutOfGoldPanel is used without a null check, so it must be assigned. Hiding it here
		// keeps an earlier failed purchase's panel from showing on reopen.
		m_OutOfGoldPanel.SetActive(false);

		if (Player.CanAfford(m_ProdBomb) == false)
		{
			transform.FindChild("premium_price/text_premium_price").GetComponent<PelvivioGUIText>().color = UnityEngine.Color.red;
		}
		else
		{
			transform.FindChild("premium_price/text_premium_price").GetComponent<PelvivioGUIText>().color = UnityEngine.Color.white;
		}
        AudioController.PlaySound("1percent_bar_show_mess_end_turn", SoundLoopType.Once);
	}
    
    public GameObject m_OutOfGoldPanel;

    public void OnCloseButton()
    {
        AudioController.PlaySound("1percent_brawl_menu_reject", SoundLoopType.Once);
        gameObject.SetActive(false);
    }

	void OnDisable()
	{
	}
	
	public void OnBuyPremiumBomb()
	{
		m_OutOfGoldPanel.SetActive(false);
        if (Player.CanAfford(m_ProdBomb))
		{
			Player.BuyProduct(m_ProdBomb);
			Pelvivio.Messaging.SendMessage("powerbomb");
            gameObject.SetActive(false);
        }
        else
        {
            AudioController.PlaySound("1percent_action_not_possible", SoundLoopType.Once);
            m_OutOfGoldPanel.SetActive(true);
        }
	}
}
