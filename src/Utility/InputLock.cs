namespace GarveVan.Utility
{
    /// <summary>
    /// Globale Eingabesperre (z.B. während Intro und Menüs). Die Schiffssteuerung liest IsLocked.
    /// </summary>
    public class InputLock
    {
        public static InputLock Instance { get; } = new InputLock();

        public bool IsLocked { get; private set; }

        public void Lock() => IsLocked = true;

        public void Unlock() => IsLocked = false;
    }
}
