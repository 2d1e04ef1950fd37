namespace GarveVan.UI
{
    /// <summary>
    /// Art eines Radar-Punkts.
    /// </summary>
    public enum RadarBlipType
    {
        Enemy,
        Asteroid
    }
}
