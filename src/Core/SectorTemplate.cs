/*
 * An editor-created asset describing one sector for a loader: its key and display name, and
 * whether it uses a hand-built scene, is a faction home sector or mixes its scene with
 * backend-spawned objects. It also holds optional environment overrides (skybox, ambient colour,
 * sun rotation, volume profile), a default player spawn point, and a list of objects to place. It
 * holds data only and has no logic of its own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace GarveVan.Core
{
    /// <summary>
    /// Lokale Sektor-Definition (Offline-Fallback oder handgemachte Szene) für den SectorLoader.
    /// </summary>
    [CreateAssetMenu(fileName = "SectorTemplate", menuName = "SpaceCluster/Sector Template")]
    public class SectorTemplate : ScriptableObject
    {
        [Header("Sektor")]
        public string sectorKey = "";
        public string displayName = "";

        [Header("Eigene Szene")]
        [Tooltip("Sektor hat eine handgemachte Szene")]
        public bool hasCustomScene;
        /// <summary>
        /// customSceneName is paired with the hasCustomScene flag above it.
        /// </summary>
        public string customSceneName = "";
        [Tooltip("Heimatsektor einer Fraktion")]
        public bool isHomeSector;
        [Tooltip("Szene additiv laden und dynamische Objekte vom Backend spawnen")]
        public bool hybridBackendSpawn;

        [Header("Environment")]
        public bool overrideEnvironment;
        public Material skyboxMaterial;
        public Color ambientColor = Color.gray;
        public Vector3 sunRotation;
        public VolumeProfile customVolumeProfile;

        [Header("Spieler")]
        public Vector3 defaultPlayerSpawn;

        [Header("Objekte")]
        public List<SpawnObject> spawnObjects = new List<SpawnObject>();

        /// <summary>
        /// Each entry pairs an identifying key and type with a prefab and its placement. Placement
        /// is a position, a single Y-axis rotation value and a uniform scale that defaults to 1.
        /// </summary>
        [Serializable]
        public class SpawnObject
        {
            public string objectKey = "";
            public string objectType = "";
            public GameObject prefab;
            public Vector3 position;
            public float rotationY;
            public float scale = 1f;
        }
    }
}
