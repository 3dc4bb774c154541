/*
 * Tracks a unit's hit points between zero and a fixed maximum, starting full at construction.
 * Damage and healing clamp to that range, and the ratio, text and alive or dead flags are read
 * from the current value.
 */
using System;

public class Health
{
    public ObservedValue<int> CurrentHealth;
    private int m_MaxHealth;

    public Health(int max_health)
    {
        CurrentHealth = new ObservedValue<int>(max_health);
        m_MaxHealth = max_health;
    }

    public float HealthRatio { get {
        return (float)CurrentHealth.Value / m_MaxHealth;
    } }
    public int HealthExact { get {
        return CurrentHealth.Value;
    }}
    
    public int HealthMax { get { return m_MaxHealth; } }
    
    public void InflictDamage(int damage) {
        CurrentHealth.Value = Math.Max(0, CurrentHealth.Value - damage);
    }
    
    public void Heal(int amount)
    {
        CurrentHealth.Value = Math.Min(m_MaxHealth, CurrentHealth.Value + amount);
    }
    
    public override string ToString() {
        // The percent is truncated, not rounded: 199 of 200 gives 0.995 and shows "99%". "Dead"
        // appears only at exactly zero.
        return IsDead ?
            "Dead" :      
            string.Format("{0}%", (int)(HealthRatio * 100));
    }
    public bool IsDead { get { return CurrentHealth.Value == 0; } }
    public bool IsAlive { get { return CurrentHealth.Value > 0; } }
}
