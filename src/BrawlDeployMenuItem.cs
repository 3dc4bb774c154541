/*
 * One entry of the radial deploy menu. It holds a crew name and a target tile, switches between
 * two background images for the spawned state, and fades its images under an alpha cap that drops
 * to half when inactive. OnInit must run first, because it finds the child images and routes the
 * button's click back to the owning menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class BrawlDeployMenuItem : MonoBehaviour
{
    public Vector3 LocalPosActive { get; set; }
    public string CrewName { get; set; }
    public TileNode SpawnTile { get; set; }

    private GameObject          m_background;
    private GameObject          m_backgroundSpawned;
    private GameObject          m_face;

    float                       m_alphaMax = 1.0f;
    Color                       m_backgroundColor = Color.white;

    public void OnInit(string name, TileNode tile, BrawlDeployMenu menu)
    {
        CrewName = name;
        SpawnTile = tile;

        m_background        = gameObject.transform.FindChild("background").gameObject;
        m_backgroundSpawned = gameObject.transform.FindChild("background_spawned").gameObject;
        m_face              = gameObject.transform.FindChild("face").gameObject;

        // The portrait is loaded from Resources under unlock/<name>; if none is found, the
        // prefab's face sprite stays.
        string assetName = "unlock"+"/"+name;
        Sprite sprite = Resources.Load<Sprite>(assetName);
        if( null != sprite )
        {
            transform.FindChild("face").gameObject.GetComponent<Image>().sprite = sprite;
        }

        Button btnSpawn = gameObject.GetComponent<Button>();
        // Existing listeners are cleared, so a re-initialised item fires only one spawn per click.
        btnSpawn.onClick.RemoveAllListeners();

        // A small handler captures menu, name and tile, because onClick takes a parameterless
        // callback.
        PreviewClickHandler pHandler = new PreviewClickHandler(menu, name, tile);

        SetSpawnedState(false);
        btnSpawn.onClick.AddListener(pHandler.OnClick);
    }

    public void SetInactive( bool inactive )
    {
        gameObject.GetComponent<Button>().enabled   = !inactive;
        
        // The cap applies from the next SetRelAlpha call; e.g. rel 1 then gives alpha 0.5.
        m_alphaMax = inactive? 0.5f : 1f;
    }

    public void SetSpawnedState( bool spawned )
    {
        if( spawned )
        {
            m_background.SetActive(false);
            m_backgroundSpawned.SetActive(true);
        }
        else
        {
            m_background.SetActive(true);
            m_backgroundSpawned.SetActive(false);
        }
    }

    public void SetRelAlpha( float rel )
    {
        // Backgrounds keep the stored colour's RGB and change only alpha, while the face is always
        // tinted white.
        Color imgColor = new Color(1f,1f,1f,rel*m_alphaMax);
        m_backgroundColor.a = rel*m_alphaMax;

        m_background.GetComponent<Image>().color = m_backgroundColor;
        m_backgroundSpawned.GetComponent<Image>().color = m_backgroundColor;
        m_face.GetComponent<Image>().color       = imgColor;
    }

    private class PreviewClickHandler
    {
        private BrawlDeployMenu m_menu;
        private string m_crewName;
        private TileNode m_TileNode;

        public PreviewClickHandler(BrawlDeployMenu menu, string name, TileNode tile)
        {
            m_menu = menu;
            m_crewName = name;
            m_TileNode = tile;
        }

        public void OnClick()
        {
            m_menu.OnSpawnButtonClick(m_crewName, m_TileNode);
        }
    }

}
