using UnityEngine;

namespace ColorZPixel
{
    /// <summary>
    /// The board under the cells: a checker of light cells, centred on the origin, that fades out as
    /// the camera zooms out (percent 0 = zoomed in, 1 = zoomed out).
    /// </summary>
    public class Pixel2dGridGenerator : MonoBehaviour
    {
        private Color           m_CheckerColor = new Color(0.92f, 0.92f, 0.92f, 1f);

        private SpriteRenderer  m_Board;

        public void SetSize(int rows, int columns)
        {
            Texture2D tTexture = new Texture2D(columns, rows, TextureFormat.RGBA32, false);
            tTexture.filterMode = FilterMode.Point;
            for (int x = 0; x < columns; x++)
            {
                for (int y = 0; y < rows; y++)
                {
                    tTexture.SetPixel(x, y, (x + y) % 2 == 0 ? Color.white : m_CheckerColor);
                }
            }
            tTexture.Apply();

            if (m_Board == null)
            {
                GameObject tObject = new GameObject("GridBoard");
                tObject.transform.SetParent(transform);
                tObject.transform.localPosition = Vector3.zero;
                m_Board = tObject.AddComponent<SpriteRenderer>();
            }
            m_Board.sprite = Sprite.Create(tTexture, new Rect(0, 0, columns, rows), new Vector2(0.5f, 0.5f), 1f);
        }

        public void SetColor(float percent)
        {
            if (m_Board != null)
            {
                m_Board.color = new Color(1f, 1f, 1f, Mathf.Clamp01(1f - percent));
            }
        }
    }
}
