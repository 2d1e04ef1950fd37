namespace GarveVan.Enemys
{
    /// <summary>
    /// Grundhaltung eines Gegners.
    /// </summary>
    public enum AIPersonality
    {
        Patrol,
        Aggressive,
        Defensive,
        Coward,
        Suicidal
    }
}
