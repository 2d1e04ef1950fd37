namespace SpaceCluster.Core
{
    /// <summary>
    /// Typisierte Metadaten eines Sektor-Objekts (aus dem Backend-JSON).
    /// </summary>
    public interface ISectorObjectMetadata
    {
        /// <summary>Prüft die Werte; bei false steht der Grund in error.</summary>
        bool Validate(out string error);
    }
}
