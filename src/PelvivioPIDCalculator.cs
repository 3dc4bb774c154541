using UnityEngine;

/// <summary>
/// Arithmetic for T so generic calculator code can add, subtract, scale and zero values.
/// </summary>
public interface PelvivioPIDCalculator<T>
{
	T Add(T a, T b);
	T Subtract(T a, T b);
	T Multiply(T a, float b); // PELVIVIO-4277 There is some terrible C#ism that don't allow the typesafe Multiply(T a, T b). Use a wrapper function in the calling code.
	T Zero();
}
