/*
 * Spawns floating damage numbers. The copy placed in the scene acts as a template: it subscribes
 * to UnitDamageIndicatorTarget and hides, and each message clones it under the same parent, pins
 * the clone to the given transform, shows the damage value and destroys the clone after 1.25
 * seconds.
 */
using Pelvivio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HitIndicator : MonoBehaviour
{
	public PelvivioGUIText label;

    public AnimationCurve waveCurveX;

    public const float upTime = 1.0f;
    public const float bounceInTime = 0.25f;
    public const float fadeInTime = 0.3f;
    public const float fadeOutTime = 0.5f;

    /// <summary>
    /// Private and not serialized, so Instantiate gives each clone its initial true; the spawner
    /// sets it false on every clone so clones do not subscribe.
    /// </summary>
    bool m_Spawner = true;

    void Start()
    {
        if (m_Spawner)
        {
            Messaging.RegisterMessage("UnitDamageIndicatorTarget", OnDisplayDamageIndicator);
            gameObject.SetActive(false);
        }
    }

    void Run(Dictionary<string, Messaging.MessageData> args)
    {
        GetComponent<OverlayLockToTarget>().SetTarget((Transform)args["transform"].Object);

        label.text = args["damage"].Int.ToString();

        StartCoroutine("AnimateUp");
        StartCoroutine(AnimateColor(args["damage"].Int > 0));
        StartCoroutine("AnimateSideMotion");
    }

    void OnDisplayDamageIndicator(Dictionary<string, Messaging.MessageData> args)
    {
        HitIndicator ind = (HitIndicator)Instantiate(this, transform.position, transform.rotation);
        ind.transform.SetParent(transform.parent);
        ind.transform.localScale = Vector3.one;
        ind.m_Spawner = false;
        ind.gameObject.SetActive(true);
        ind.Run(args);
    }

    void OnDestroy()
    {
        Messaging.DeRegisterMessage("UnitDamageIndicatorTarget", OnDisplayDamageIndicator);

    }

    /// <summary>
    /// Waits bounceInTime plus upTime, 0.25 + 1.0 seconds, then removes the clone.
    /// </summary>
    IEnumerator AnimateUp()
    {
        yield return new WaitForSeconds(bounceInTime);

        yield return new WaitForSeconds(upTime);
        gameObject.SetActive(false);
        Destroy(gameObject);
    }
    IEnumerator AnimateSideMotion()
    {
        yield return new WaitForSeconds(bounceInTime);
    }

    IEnumerator AnimateColor(bool heal)
    {
        Color invis = new Color(1, 1, 1, 0);
        if (heal)
        {
            invis = Color.white;
            invis.a = 0;
        }

        yield return new WaitForSeconds(upTime * 0.75f);
    }
}
