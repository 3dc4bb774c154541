using UnityEngine;


// Pid controller
// The controller is designed to make an output follow an input
// Setting the values will give you different types of response
// Read up on PID controllers for more information


public class PelvivioPIDCalculatorFloat : PelvivioPIDCalculator<float>
{
	public float Add(float a, float b)
	{
		return a + b;
	}
	
	public float Multiply(float a, float b)
	{
		return a * b;
	}
	
	public float Subtract(float a, float b)
	{
		return a - b;
	}
	
	public float Zero()
	{
		return 0.0f;
	}
}

public class PelvivioPIDCalculatorVector3 : PelvivioPIDCalculator<Vector3>
{
	public Vector3 Add(Vector3 a, Vector3 b)
	{
		return a + b;
	}
	
	public Vector3 Multiply(Vector3 a, float b)
	{
		return a * b;
	}
	
	public Vector3 Subtract(Vector3 a, Vector3 b)
	{
		return a - b;
	}
	
	public Vector3 Zero()
	{
		return Vector3.zero;
	}
}

public class PelvivioPIDCalculatorVector2 : PelvivioPIDCalculator<Vector2>
{
	public Vector2 Add(Vector2 a, Vector2 b)
	{
		return a + b;
	}
	
	public Vector2 Multiply(Vector2 a, float b)
	{
		return a * b;
	}
	
	public Vector2 Subtract(Vector2 a, Vector2 b)
	{
		return a - b;
	}
	
	public Vector2 Zero()
	{
		return Vector2.zero;
	}
}


public class PelvivioPIDController<T>
{
	public PelvivioPIDController(PelvivioPIDCalculator<T> calculator, float p = 0.0f, float i = 0.0f, float d = 0.0f, uint buffer_size = 16)
	{
		SetGain(p, i, d);
		
		m_Buffer = new T [buffer_size];
		m_Calculator = calculator;
		
		Clear();
	}
	
	public void Clear()
	{
		m_Index = 0;
		System.Array.Clear(m_Buffer, 0, m_Buffer.Length);
		
		// Resetting m_P to zero makes the first derivative after Clear measure the jump from zero
		// to the current error.
		m_P = m_Calculator.Zero();
		m_I = m_Calculator.Zero();
		m_D = m_Calculator.Zero();
	}
	
	public void SetGain(float p, float i, float d)
	{
		m_PGain = p;
		m_IGain = i;
		m_DGain = d;
	}
	
	public void Update(T expected, T actual, float delta_time)
	{
		// Temp hack to prevent crashes when time hasn't progressed
		if(delta_time > 0.0f)
		{
			float delta_time_recipricol = 1.0f / delta_time;
			
			T error = m_Calculator.Subtract(expected, actual);
			
			// Cache this value
			m_Buffer[m_Index] = m_Calculator.Multiply(error, delta_time);
			// The buffer is a ring, so the integral covers only the last buffer_size samples, 16
			// by default.
			m_Index = (m_Index + 1) % m_Buffer.Length;
			
			// Sums the whole buffer each update; slots not yet written still hold default values,
			// which are zero for float and vectors.
			m_I = m_Buffer[0];
			for(int i = 1 ; i < m_Buffer.Length ; ++i)
			{
				m_I = m_Calculator.Add(m_I, m_Buffer[i]);
			}

			// The derivative uses the previous error stored in m_P, so m_P must be updated only
			// after this line.
			m_D = m_Calculator.Multiply(m_Calculator.Subtract(error, m_P), delta_time_recipricol);
			m_P = error;
		}
	}
	
	public T GetOutput()
    {
        return m_Calculator.Add(
					m_Calculator.Add(
						m_Calculator.Multiply(m_P, m_PGain), 
						m_Calculator.Multiply(m_I, m_IGain)), 
					m_Calculator.Multiply(m_D, m_DGain));
    }

	// The buffer of previous deltas
	private T [] m_Buffer;
	
	// Our write index into the buffer
	private int m_Index;
	
	// Our P I and D terms of the PID controller
	private T m_P;
	private T m_I;
	private T m_D;
	
	// Our gain variables controlling the feedback
	private float m_PGain;
	private float m_IGain;
	private float m_DGain;
	
	// Our interface to deal with any value type
	private PelvivioPIDCalculator<T> m_Calculator;
}
