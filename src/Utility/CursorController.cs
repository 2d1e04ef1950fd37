using UnityEngine;

namespace GarveVan.Utility
{
    /// <summary>
    /// Zentrale Cursor-Steuerung.
    /// </summary>
    public static class CursorController
    {
        /// <summary>Gibt den Cursor frei (entsperrt und sichtbar), z.B. für Menüs.</summary>
        public static void Release()
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }
}
