using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GarveVan.UI
{
    /// <summary>
    /// HUD-Indikatoren für Ziele (Baken, Missionsziele, Drohnen): einer pro Ziel im Indicator-Canvas.
    /// Ein zerstörtes Ziel nimmt seinen Indikator über IndicatorAutoRemove mit.
    /// Positionen (anchoredPosition) gelten relativ zur Mitte des bildschirmfüllenden Containers.
    /// </summary>
    public class IndicatorManager : MonoBehaviour
    {
        public static IndicatorManager Instance { get; private set; }

        [Tooltip("Container im Indicators-Canvas")]
        [SerializeField] private Transform indicatorRoot;
        [Tooltip("Optional: Prefab eines Indikators (mit Image)")]
        [SerializeField] private GameObject indicatorPrefab;
        [SerializeField] private Color droneColor = Color.red;

        private readonly Dictionary<GameObject, GameObject> _indicators = new Dictionary<GameObject, GameObject>();

        private void Awake()
        {
            Instance = this;
            if (indicatorRoot == null) indicatorRoot = transform;
        }

        /// <summary>
        /// Setzt jeden Indikator auf den Bildschirmpunkt seines Ziels; Ziele hinter der Kamera oder
        /// außerhalb des Bildschirms halten ihren Indikator am Bildschirmrand, in Richtung des Ziels.
        /// </summary>
        private void LateUpdate()
        {
            var cam = UnityEngine.Camera.main;
            if (cam == null) return;

            var center = new Vector2(Screen.width, Screen.height) * 0.5f;
            foreach (var pair in _indicators)
            {
                Vector3 screen = cam.WorldToScreenPoint(pair.Key.transform.position);
                // Hinter der Kamera ist die Projektion gespiegelt
                Vector2 offset = ((Vector2)screen - center) * (screen.z < 0f ? -1f : 1f);
                bool onScreen = screen.z > 0f && Mathf.Abs(offset.x) <= center.x && Mathf.Abs(offset.y) <= center.y;
                // Am Rand: Richtung beibehalten, auf die Bildschirmkante skalieren
                if (!onScreen)
                    offset = offset * Mathf.Min(center.x / Mathf.Abs(offset.x), center.y / Mathf.Abs(offset.y));
                ((RectTransform)pair.Value.transform).anchoredPosition = offset;
            }
        }

        public void AddBeaconIndicator(GameObject target, Color color) => AddIndicator(target, color);

        public void AddObjectiveIndicator(GameObject target, Color color) => AddIndicator(target, color);

        public void AddDroneIndicator(GameObject target) => AddIndicator(target, droneColor);

        public void RemoveIndicator(GameObject target)
        {
            if (target is null || !_indicators.TryGetValue(target, out var indicator)) return;
            _indicators.Remove(target);
            if (indicator != null) Destroy(indicator);
        }

        private void AddIndicator(GameObject target, Color color)
        {
            if (target == null) return;
            RemoveIndicator(target);

            GameObject indicator;
            if (indicatorPrefab != null)
                indicator = Instantiate(indicatorPrefab, indicatorRoot);
            else
            {
                indicator = new GameObject("Indicator", typeof(RectTransform));
                indicator.transform.SetParent(indicatorRoot, false);
            }
            indicator.name = $"Indicator_{target.name}";
            var image = indicator.GetComponent<Image>();
            if (image == null) image = indicator.AddComponent<Image>();
            image.color = color;
            _indicators[target] = indicator;

            if (target.GetComponent<IndicatorAutoRemove>() == null)
                target.AddComponent<IndicatorAutoRemove>();
        }
    }
}
