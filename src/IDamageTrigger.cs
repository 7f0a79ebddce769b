using UnityEngine;

// Something that hurts the player on touch, and says which way the hit knocks the player
public interface IDamageTrigger
{
	Vector3 GetDamageKnockbackDir();
}
