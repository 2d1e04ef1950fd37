namespace GarveVan.Enemys
{
    /// <summary>
    /// Flugstil eines Gegners im Kampf.
    /// </summary>
    public enum MovementStyle
    {
        Orbit,
        Strafe,
        Sniper,
        Swarm,
        Stationary
    }
}
