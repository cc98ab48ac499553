/*
 * Cycles the renderer's material colour through colorArray, stepping one entry whenever the
 * accumulated frame time reaches interval; a null or empty array leaves the colour alone.
 */
using UnityEngine;

namespace ColorZPixel
{
    /// <summary>
    /// Blinks the tip quad through colorArray.
    /// </summary>
    public class PixelTipQuadEffect : MonoBehaviour
    {
        public Color[]      colorArray;
        public float        interval = 0.5f;

        private float       m_Timer;
        private int         m_Index;

        private void Update()
        {
            if (colorArray == null || colorArray.Length == 0)
            {
                return;
            }

            m_Timer += Time.deltaTime;
            if (m_Timer < interval)
            {
                return;
            }
            m_Timer = 0f;
            // The index steps before the colour is applied, so entry 0 shows only after wrapping:
            // with three colours the order is 1, 2, 0.
            m_Index = (m_Index + 1) % colorArray.Length;

            Renderer tRenderer = GetComponent<Renderer>();
            if (tRenderer != null)
            {
                tRenderer.material.color = colorArray[m_Index];
            }
        }
    }
}
