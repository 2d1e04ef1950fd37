using UnityEngine;

namespace GarveVan.UI
{
/// <summary>
/// Hilfsklasse: Deregistriert sich beim Zerstören vom IndicatorManager.
/// </summary>
public class IndicatorAutoRemove : MonoBehaviour
{
    void OnDestroy()
    {
        // The manager may already be destroyed during scene teardown, so the check avoids a call
        // on a missing instance.
        if (IndicatorManager.Instance != null)
            IndicatorManager.Instance.RemoveIndicator(gameObject);
    }
}
}
