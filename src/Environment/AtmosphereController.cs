/*
 * Applies a sector's skybox and ambient light to the global RenderSettings from an
 * inspector-filled list, and uses the default skybox and ambient colour when a sector has no
 * entry. Instance points to the most recently awoken controller. No duplicate check or
 * DontDestroyOnLoad is done here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarveVan.Environment
{
    /// <summary>
    /// Setzt Skybox und Umgebungslicht je Sektor.
    /// </summary>
    public class AtmosphereController : MonoBehaviour
    {
        public static AtmosphereController Instance { get; private set; }

        [Header("Standard")]
        [SerializeField] private Material defaultSkybox;
        [SerializeField] private Color defaultAmbient = Color.gray;

        [Header("Sektoren")]
        [SerializeField] private List<SectorAtmosphere> sectors = new List<SectorAtmosphere>();

        [Serializable]
        public class SectorAtmosphere
        {
            public string sectorKey = "";
            public Material skybox;
            public Color ambientColor = Color.gray;
        }

        private void Awake()
        {
            // The last controller to wake wins. An earlier one is simply replaced, not destroyed.
            Instance = this;
        }

        /// <summary>Wendet die Atmosphäre des Sektors an; unbekannte Sektoren bekommen die Standardwerte.</summary>
        public void Apply(string sectorKey)
        {
            // Keys are matched by exact, case-sensitive string equality, and only the first
            // matching entry is used. Later entries with the same key are ignored.
            var entry = sectors.Find(s => s.sectorKey == sectorKey);
            if (entry == null)
            {
                Debug.Log($"[AtmosphereController] Kein Eintrag für '{sectorKey}' - Standardwerte.");
                ApplyDefaults();
                return;
            }

            // Only the skybox falls back to the default when the entry's skybox is unset. The
            // ambient colour is always taken from the entry.
            RenderSettings.skybox = entry.skybox != null ? entry.skybox : defaultSkybox;
            RenderSettings.ambientLight = entry.ambientColor;
            Debug.Log($"[AtmosphereController] Atmosphäre für '{sectorKey}' gesetzt.");
        }

        public void ApplyDefaults()
        {
            RenderSettings.skybox = defaultSkybox;
            // RenderSettings are global, so these values replace whatever the previous sector or
            // scene had set.
            RenderSettings.ambientLight = defaultAmbient;
        }
    }
}
