/// <summary>
/// Carries the player and the CollectibleManager that every pooled Collectible reads in Initialize.
/// </summary>
public class CollectiblePoolInfo : PoolInfo
{
    public CharacterSimple player;
    public CollectibleManager manager;

    public CollectiblePoolInfo(CharacterSimple cs, CollectibleManager cm)
    {
        player = cs;
        manager = cm;
    }
}
