using System;
using System.Collections.Generic;

public class CrewMemberInstance
{
	#region Member variables
	/// <summary>
	/// Shared template data. Per-member state lives in m_InstanceVariables.
	/// </summary>
	private readonly CrewMemberTemplate m_MemberData;
	
	#endregion
	
	#region Instance variables
	/// <summary>
	/// Mutable state kept apart from the read-only template. Buffs build up by adding until
	/// ClearBuffs is called.
	/// </summary>
	class InstanceVariables
	{
		internal Health m_Health;
		internal float m_AttackDamageBuffs;
		internal float m_PhysicalShieldBuffs;
		/// <summary>
		/// Set by the caller and only stored here; nothing in this class reads the time.
		/// </summary>
		internal DateTime m_LastUpdateTime;
		internal List<string> m_Gear = new List<string>(); // List of gear asset names
	}
	
	InstanceVariables m_InstanceVariables;
	
	#endregion
	
	/// <summary>
	/// Initializes a new instance of the <see cref="CrewMemberInstance"/> class.
	/// </summary>
	/// <param name='cm'>
	/// The crew member template.
	/// </param>
	public CrewMemberInstance (CrewMemberTemplate cm, DateTime last_update_time)
	{
		m_MemberData = cm;
		
		m_InstanceVariables = new InstanceVariables();
		// Each instance starts at full health, using the template's Health value as both current
		// and maximum.
		m_InstanceVariables.m_Health = new Health(cm.Health);
		m_InstanceVariables.m_LastUpdateTime = last_update_time;
	}
	
	/// <summary>
	/// Gets the id.
	/// </summary>
	/// <value>
	/// The id.
	/// </value>
	public string Id { get {
			return m_MemberData.Id;
	} }
	
	#region Buffs
	/// <summary>
	/// Resets both buff totals to zero. Gear is left as it is.
	/// </summary>
	public void ClearBuffs() {
		m_InstanceVariables.m_AttackDamageBuffs = 0;
		m_InstanceVariables.m_PhysicalShieldBuffs = 0;
	}
	
	/// <summary>
	/// Returns true if this crewmember has an owned gear instance of gear_name
	/// This just checks if this crew-member instance owns this gear, it does not
	/// check if we own this gear in general (using player/inventory)
	/// </summary>
	/// <param name="gear_name"></param>
	/// <returns></returns>
	public bool HasGear(string gear_name)
	{ 
		return m_InstanceVariables.m_Gear.Contains(gear_name);
	}
	
	public string[] Gear
	{ 
		// Returns a copy, so changing the array does not change the owned gear.
		get { return m_InstanceVariables.m_Gear.ToArray(); }
	}

	public void ClearGear()
	{
		m_InstanceVariables.m_Gear.Clear();
	}
	
	/// <summary>
	/// Gear names are kept without duplicates; adding a name that is already owned does nothing.
	/// </summary>
	public void ApplyGear(string item_name)
	{
		if (!HasGear(item_name))
		{
			m_InstanceVariables.m_Gear.Add(item_name);
		}
	}
	
	/// <summary>
	/// Buffs add up. For example, buffs of 2 and 3 give a total of 5, which AttackDamage adds to
	/// the template value.
	/// </summary>
	public void ApplyAttackDamageBuff(float buff) {
		m_InstanceVariables.m_AttackDamageBuffs += buff;
	}
	
	public void ApplyPhysicalShieldBuff(float buff) {
		m_InstanceVariables.m_PhysicalShieldBuffs += buff;
	}
	
	public Health Health { 
		get {
			return m_InstanceVariables.m_Health;
		}	
	}
	
	public bool HasPhysicalShieldBuff { get {
			return m_InstanceVariables.m_PhysicalShieldBuffs > 0;
	} }
	
	public bool HasPhysicalDamageBuff { get {
			return m_InstanceVariables.m_AttackDamageBuffs > 0;
	} }
	#endregion
	
	#region Data getters
	/// <summary>
	/// Gets the attack damage. This reads the value straight from our definition plus what the current buffs are.
	/// </summary>
	/// <value>
	/// The attack damage.
	/// </value>
	public float AttackDamage { get {
			return m_MemberData.AttackDamage + m_InstanceVariables.m_AttackDamageBuffs;
	} }
	
	/// <summary>
	/// Gets the attack damage. This reads the value straight from our definition
	/// </summary>
	/// <value>
	/// The el attack damage.
	/// </value>
	public int ElAttackDamage { get {
			return m_MemberData.ElAttackDamage;
	} }
	
	public int MoveRange { get {
			return m_MemberData.MoveRange; 
	} }
	
	public int AttackRange { get {
			return m_MemberData.AttackRange;
	} }
	
	/// <summary>
	/// Gets the physical shield. This is the sum of the current shield buffs.
	/// </summary>
	/// <value>
	/// The physical shield.
	/// </value>
	public float PhysicalShield { get {
			return m_InstanceVariables.m_PhysicalShieldBuffs;
	} }
	
	public int AttackDisplacement { get {  return m_MemberData.AttackDisplacement; } }
	public int AttackChain { get {  return m_MemberData.AttackChain; } }
	
	public MapNav.TilesLayout MoveLayout { get {
			return m_MemberData.MoveLayout;
	} }
	
	public MapNav.TilesLayout AttackLayout { get {
			return m_MemberData.AttackLayout;
	} }
	
	public DateTime LastUpdateTime {
		get {
			return m_InstanceVariables.m_LastUpdateTime;
		}
		set {
			m_InstanceVariables.m_LastUpdateTime = value;
		}
	}
	#endregion
}
