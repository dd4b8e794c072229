// Stand-in for UnityEngine's Bounds (engine not available here): only the members the app and the
// engine stand-in (Renderer.bounds) call.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Bounds also has size, Contains and Expand, and its center and extents can be set;
    /// here those are absent or read-only.
    /// </summary>
    [Serializable]
    public struct Bounds
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 center
        {
            get { return m_Center; }
        }

        public Vector3 extents
        {
            get { return m_Extents; }
        }

        public Vector3 min
        {
            get { return m_Center - m_Extents; }
        }

        public Vector3 max
        {
            get { return m_Center + m_Extents; }
        }

        // Grows to hold both boxes.
        public void Encapsulate(Bounds bounds)
        {
            Vector3 lo = min;
            Vector3 hi = max;
            Vector3 otherLo = bounds.min;
            Vector3 otherHi = bounds.max;
            Vector3 newLo = new Vector3(Math.Min(lo.x, otherLo.x), Math.Min(lo.y, otherLo.y), Math.Min(lo.z, otherLo.z));
            Vector3 newHi = new Vector3(Math.Max(hi.x, otherHi.x), Math.Max(hi.y, otherHi.y), Math.Max(hi.z, otherHi.z));
            m_Extents = (newHi - newLo) * 0.5f;
            m_Center = newLo + m_Extents;
        }
    }
}
