// Argument objects for Pelvivio.Messaging.SendMessage(string, object): each public property reaches
// the receivers as args["<property name>"], so the property names are the keys the receivers read.

// RefreshDeckSprites from Brawl.Start: no receiver in the scripts reads the argument, so it sends none.
public class RefreshDeckSpritesArguments<T>
{
	public RefreshDeckSpritesArguments(T brawl) { }
}

// on_ui_event: args["UIEvent"].String (AudioController).
public class UIEventArguments<T>
{
	private readonly T m_UIEvent;
	public UIEventArguments(T UIEvent) { m_UIEvent = UIEvent; }
	public T UIEvent { get { return m_UIEvent; } }
}

// OnTurnChange: args["player"].Int (TurnIndicator, AudioController).
public class TurnChangeArguments<T>
{
	private readonly T m_player;
	public TurnChangeArguments(T player) { m_player = player; }
	public T player { get { return m_player; } }
}

// UnitDamageIndicatorTarget: args["damage"].Int and args["transform"].Object (HitIndicator).
public class DamageIndicatorArguments<T1, T2>
{
	private readonly T1 m_damage;
	private readonly T2 m_transform;
	public DamageIndicatorArguments(T1 damage, T2 transform) { m_damage = damage; m_transform = transform; }
	public T1 damage { get { return m_damage; } }
	public T2 transform { get { return m_transform; } }
}

// CharacterAnimation: args["animation"].String (AudioController).
public class CharacterAnimationArguments<T>
{
	private readonly T m_animation;
	public CharacterAnimationArguments(T animation) { m_animation = animation; }
	public T animation { get { return m_animation; } }
}

// OnTurnChange from the brawl tutorial screen: the same "player" argument as TurnChangeArguments.
public class MessageDataValue<T> : TurnChangeArguments<T>
{
	public MessageDataValue(T player) : base(player) { }
}
