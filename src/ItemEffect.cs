namespace LD31
{
    /// <summary>
    /// What picking up an item does; World.CreateItem rolls one of the five at random.
    /// </summary>
    enum ItemEffect
    {
        IncreaseExplosion,
        IncreaseDamage,
        Speed,
        ExtraBomb,
        Heal
    }
}
