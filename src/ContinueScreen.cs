/*
 * Offers a revive for the "standard_revive" product. Awake writes its price into the label once,
 * and each enable colours that price red when the player can't afford it. While the gold shop
 * panel is closed, Update plays a counter tick. Buying spends the product, sends "TriggerRevive"
 * and hides the screen; failing swaps this screen for the gold shop.
 */
using UnityEngine;

public class ContinueScreen : MonoBehaviour
{
	public GameObject m_GoldShopPanel;
    private ProductSpecification m_ProdRevive;
    /// <summary>
    /// The first tick plays 0.1 s after updates start, and later ticks play every second because
    /// the timer is reset to 1. The timer is not reset on re-enable.
    /// </summary>
    private float m_timer = 0.1f;

    void Awake()
	{
        m_ProdRevive = Configure.Products["standard_revive"];
        transform.FindChild("sprite_premium_currency/text_amount").GetComponent<PelvivioGUIText>().text = m_ProdRevive.Price.ToString();
    }
	
	void OnEnable()
	{
		if (Player.CanAfford(m_ProdRevive) == false)
		{
			transform.FindChild("sprite_premium_currency/text_amount").GetComponent<PelvivioGUIText>().color = UnityEngine.Color.red;
		}
		else
		{
			transform.FindChild("sprite_premium_currency/text_amount").GetComponent<PelvivioGUIText>().color = UnityEngine.Color.white;
		}
	}
	
	void OnDisable()
	{
	}
	
	void Update()
	{
        if (!m_GoldShopPanel.activeSelf)
        {
            m_timer -= Time.deltaTime;
            if (m_timer <= 0)
            {
                m_timer = 1;
                AudioController.PlaySound("1percent_continue_counter", SoundLoopType.Once);
            }
        }
	}
	
	public void OnBuyRevive()
	{
		if (Player.CanAfford(m_ProdRevive))
		{
			Player.BuyProduct(m_ProdRevive);
			Pelvivio.Messaging.SendMessage("TriggerRevive");
			gameObject.SetActive(false);
            AudioController.PlaySound("1percent_continue_screen_disappear", SoundLoopType.Once);
		}
        else
        {
            AudioController.PlaySound("1percent_action_not_possible", SoundLoopType.Once);
			if (m_GoldShopPanel != null)
			{
				// The shop is given this screen as PanelToOpenOnExit before the panels swap active
				// states.
				m_GoldShopPanel.GetComponent<ShopScreen>().PanelToOpenOnExit = gameObject;
				m_GoldShopPanel.SetActive(true);
				gameObject.SetActive(false);
			}
        }
	}
}
