/*
 * Marks a scenery landmark with its source asset name, collider and LOD group.
 */
using UnityEngine;

namespace SovereignStorm
{
    public sealed class EnvironmentLandmark : MonoBehaviour
    {
        public string sourceAsset;
        public MeshCollider body;
        public LODGroup detail;
    }
}
