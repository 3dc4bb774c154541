using System.Collections.Generic;

/// <summary>
/// A value that tells its observers every time it is set, even to the value it already has.
/// Generic observers receive (this, Context, previous, new) boxed; typed observers receive
/// (Context, previous, new). An observer added twice is kept once.
/// </summary>
public class ObservedValue<T> : IObservedValue
{
	public delegate void OnValueChanged(object context, T previous_value, T new_value);

	private T m_Value;
	private List<OnValueChangedGeneric> m_GenericObservers = new List<OnValueChangedGeneric>();
	private List<OnValueChanged> m_Observers = new List<OnValueChanged>();

	public ObservedValue(T initial_value)
	{
		m_Value = initial_value;
	}

	/// <summary>
	/// Passed to every observer, so that static callbacks know whose value changed.
	/// </summary>
	public object Context { get; set; }

	public T Value
	{
		get { return m_Value; }
		set
		{
			T previous_value = m_Value;
			m_Value = value;

			// Copies, as an observer may add or remove observers.
			foreach (OnValueChangedGeneric observer in m_GenericObservers.ToArray())
			{
				observer(this, Context, previous_value, value);
			}
			foreach (OnValueChanged observer in m_Observers.ToArray())
			{
				observer(Context, previous_value, value);
			}
		}
	}

	public void AddObserver(OnValueChangedGeneric observer)
	{
		if (!m_GenericObservers.Contains(observer))
		{
			m_GenericObservers.Add(observer);
		}
	}

	public void RemoveObserver(OnValueChangedGeneric observer)
	{
		m_GenericObservers.Remove(observer);
	}

	public void AddObserver(OnValueChanged observer)
	{
		if (!m_Observers.Contains(observer))
		{
			m_Observers.Add(observer);
		}
	}

	public object GetValueRaw()
	{
		return m_Value;
	}

	public override string ToString()
	{
		return m_Value == null ? string.Empty : m_Value.ToString();
	}
}
