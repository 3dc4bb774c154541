/*
 * On Awake, gives the renderer's own material a random opaque colour whose channels are snapped to
 * multiples of 1 / _amountOfShades. A channel that lands on 1.0 then overrides the other two.
 */
using UnityEngine;

public class LimitedRandomizeColor : MonoBehaviour
{

    public float _minimumValue = 0.1f;
    public float _maximumValue = 1.0f;
    public int _amountOfShades = 2;
    private float _newR = 0.5f;
    private float _newG = 0.5f;
    private float _newB = 0.5f;

    void Awake()
    {
        if (GetComponent<Renderer>())
        {
            // With 2 shades: 0.7 × 2 = 1.4 rounds to 1 and gives 0.5, while 0.8 × 2 = 1.6 rounds
            // to 2 and gives 1.0. Mathf.Round sends .5 to the even number, and 0 shades gives NaN.
            _newR = Mathf.Round(Random.Range(_minimumValue, _maximumValue) * _amountOfShades) / _amountOfShades;
            _newG = Mathf.Round(Random.Range(_minimumValue, _maximumValue) * _amountOfShades) / _amountOfShades;
            _newB = Mathf.Round(Random.Range(_minimumValue, _maximumValue) * _amountOfShades) / _amountOfShades;

            // Checked in order, so later channels win: R = 1 with B = 1 ends as (0.33, 0.5, 1).
            if (_newR == 1.0f)
            {
                _newG = 0;
                _newB = 0;
            }
            if (_newG == 1.0f)
            {
                _newR = 0.33f;
                _newB = 0.33f;
            }
            if (_newB == 1.0f)
            {
                _newG = 0.5f;
                _newR = 0.33f;
            }        
        
            // Assigning through .material gives this renderer its own material copy.
            GetComponent<Renderer>().material.color = new Color(_newR, _newG, _newB, 1.0f);
        }
    }
}
