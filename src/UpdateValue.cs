using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This animates a displayed value toward targets received on the _event message over _updateTime
/// seconds. With m_OnlyGrow, a decrease is shown as filling to the old max and then counting up
/// from 0 to the new value.
/// </summary>
public abstract class UpdateValue : MonoBehaviour
{
	public float _updateTime = 2.0F;
	
	protected bool  _updating = false;
	protected int   _value = 0;
	protected float _prevValue = 0;
	protected float _maxValue;
	
	private float   _updateDelta;
	
	protected bool  _grow;
	
	public string   _event;
	
	public bool     m_OnlyGrow = false;
	
	// Only relevant if m_OnlyGrow is set
	private Dictionary<string, Pelvivio.Messaging.MessageData> m_ResendArgs;
	
	protected abstract void Setup();
	protected abstract void UpdateValueInternal(float prev, float max);
	protected virtual void BeginUpdate(Dictionary<string, Pelvivio.Messaging.MessageData> args){}
	protected virtual void EndUpdate()                                          {}
	
    #region Events ==========================================
    /// <summary>
    /// The args must contain "value" and "max", read as ints.
    /// </summary>
    void _OnUpdate(Dictionary<string, Pelvivio.Messaging.MessageData> args)
    {
		// If a previous update was postponed, use it, and ignore this input!
		if( m_ResendArgs != null )
		{
			// A postponed target is applied as the starting point, so the new animation starts
			// from it.
			_value    = m_ResendArgs["value"].Int;
			_maxValue = m_ResendArgs["max"].Int;
			m_ResendArgs = null;
		}

		// Save previous value.
		_prevValue = _value;
		
		// Save old max value. (To be used if new is growing)
		float old_max_value = _maxValue; 
		 
		// Set target value and reset progress.
		_value    = args["value"].Int;
		_maxValue = args["max"].Int; 
		_updating = true;

        // Growing or shrinking?
        _grow = _prevValue <= _value;
        
        // Should this update be sent until next downwards count-up?
		if( !_grow && m_OnlyGrow )
		{
			// Store arguments, so they can be used on next up-count.
			m_ResendArgs = args;
			
			// Do a fake grow, continueing up.
			_grow = true;
			// In fake-grow mode the bar fills to the previous max. The real target is resent once
			// it arrives there.
			_value = (int)old_max_value;
		}
		else
		{
			// Let everything continue as normal.
			m_ResendArgs = null;
		}
		
        // The speed is fixed so that any distance takes _updateTime seconds. For example, 30→80
        // over 2 s moves at 25 per second.
        _updateDelta = Mathf.Abs(_prevValue - _value) / _updateTime;

        BeginUpdate(args);
    }
    #endregion================================================
    
    void Awake()
    {
        Pelvivio.Messaging.RegisterMessage(_event, _OnUpdate);
    
		Setup();
    }
    
    void OnDestroy()
    {
        Pelvivio.Messaging.DeRegisterMessage(_event, _OnUpdate);
    }
    
    void Update()
    {
        if(_updating)
        {
            // Animate label
            bool reached_target     = false;
            
            if(_grow)
            {
                _prevValue += _updateDelta * Time.deltaTime;
                reached_target = _prevValue >= _value;
            }
            else
            {
                _prevValue -= _updateDelta * Time.deltaTime;
                reached_target = _prevValue <= _value;
            }

            // Reached target value.
            if(reached_target)
            {
                _prevValue = _value;    
                _updating = false;
                
                EndUpdate();
                
                // for growing
                if ( m_ResendArgs != null )
                {
					// The pending args are cleared before resending, because SendMessage may
					// re-enter _OnUpdate synchronously.
					var temp = m_ResendArgs;
                    m_ResendArgs = null;
                    // Counting resumes from zero, which makes a decrease look like a wrap-around.
                    _value = 0;// restart value
                    Pelvivio.Messaging.SendMessage( _event, temp );
                }
            }
            UpdateValueInternal(_prevValue, _maxValue);
        }
    }
}
