namespace GarveVan.UI
{
    /// <summary>
    /// Art einer Toast-Benachrichtigung.
    /// </summary>
    public enum NotificationType
    {
        Info
    }
}
