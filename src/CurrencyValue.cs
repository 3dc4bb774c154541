/// <summary>
/// Observed currency count that prints with group separators and no decimals.
/// </summary>
public class CurrencyValue : ObservedValue<int>
{
    public CurrencyValue(int initial_value) : base(initial_value) {}
    public override string ToString() { return string.Format("{0:n0}", Value); }
}
