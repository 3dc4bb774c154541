/*
 * Fills the grid with one row per entry of PelvivioFacebook.Friends, with the rank taken from list
 * order. The player's own row is highlighted, and every other row gets a gift button aimed at that
 * friend. Because of the construction flag, later enables reuse these rows, so score changes made
 * after the first build are not shown.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the Facebook friends leaderboard once, ranked in the order of PelvivioFacebook.Friends.
/// </summary>
public class LeaderboardScreen : MonoBehaviour
{
	public GameObject m_Grid;
	public GameObject m_ScrollView;

	private bool m_ConstructedLeaderboard = false;

	void FillLeaderBoard()
	{
		// Scores are refreshed before any row reads StarCount.
		PelvivioFacebook.UpdateScores();
		GameObject prefab = Resources.Load("leaderboard_item") as GameObject;
		RectTransform child = prefab.transform as RectTransform;
		VerticalLayoutGroup gui_layout = m_Grid.GetComponent<VerticalLayoutGroup>();
		RectTransform gui_transform = m_Grid.transform as RectTransform;
		// Height is the row height times the friend count, plus spacing between rows: 5 friends,
		// spacing 10 and row height 80 give 40 + 400 = 440.
		float padding = gui_layout.spacing * (PelvivioFacebook.Friends.Length - 1);
		gui_transform.sizeDelta = new Vector2(gui_transform.sizeDelta.x, padding + PelvivioFacebook.Friends.Length * child.sizeDelta.y);

		int player_index = 0;

		for (int i = 0; i < PelvivioFacebook.Friends.Length; i++)
		{
			PelvivioFacebook.FBUserData friend_data = PelvivioFacebook.Friends[i];
			GameObject friend = GameObject.Instantiate(prefab);
			friend.transform.SetParent(m_Grid.transform, false);

			GameObject send_button = friend.transform.FindChild("button_send_gift").gameObject;
			// The player's row is found by reference equality with PlayerUserData. It gets a fixed
			// semi-transparent tint and no gift button.
			if (friend_data == PelvivioFacebook.PlayerUserData)
			{
				player_index = i;
				Image background = friend.transform.FindChild("plate_background").GetComponent<Image>();
				background.color = new Color(0.88f, 0.24f, 0.01f, 0.7f);
				send_button.SetActive(false);
			}
			else
			{
				GameObject pizza_sent = send_button.transform.FindChild("sprite_gift_sent").gameObject;
				pizza_sent.SetActive(false);
				send_button.SetActive(true);
				SendPizzaRequest sender = friend.GetComponent<SendPizzaRequest>();
				// The row's SendPizzaRequest is pointed at this friend, with the gift-sent marker
				// hidden.
				sender.m_RecipientUserData = friend_data;
			}

			RawImage facebook_image = friend.transform.FindChild("image_facebook").GetComponent<RawImage>();
			PelvivioGUIText name_text = friend.transform.FindChild("name").GetComponent<PelvivioGUIText>();
			PelvivioGUIText star_count_text = friend.transform.FindChild("xp_image/xp_number").GetComponent<PelvivioGUIText>();
			PelvivioGUIText rank_text = friend.transform.FindChild("rank").GetComponent<PelvivioGUIText>();

			name_text.text = friend_data.Name;
			star_count_text.text = friend_data.StarCount.ToString();
			rank_text.text = (i+1).ToString();
			facebook_image.texture = friend_data.ProfileTexture;

			friend.SetActive(true);
		}

		ScrollRect scroll_view = m_ScrollView.GetComponent<ScrollRect>();
		// Scrolls toward the player's row, with 1 as the top. With 10 friends and the player at
		// index 4, the position is 1 - 4/10 = 0.6. If the player is not found, player_index stays
		// 0 and the list opens at the top.
		scroll_view.normalizedPosition = new Vector2(0, 1.0f - (float)player_index / PelvivioFacebook.Friends.Length);
	}

	void OnEnable()
	{
		// Without Facebook attached, the flag stays false, so a later enable with Facebook
		// attached still builds the list.
		if(PelvivioFacebook.FacebookAttached && !m_ConstructedLeaderboard)
		{
			FillLeaderBoard();
			m_ConstructedLeaderboard = true;
		}

		gameObject.SetActive(true);
	}

	void OnDisable()
	{
		gameObject.SetActive(false);
	}

}
