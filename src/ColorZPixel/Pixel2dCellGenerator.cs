/*
 * Builds the cell grid of the chunk-quad scene from PixelFileData and keeps each chunk texture in
 * step with the cells' colours. CreateCells must run first: it sizes the grid and collider, makes
 * the chunk objects, and files every dot of each picture colour into its chunk. It then replays
 * paintRecordDic, which has to be filled beforehand, to restore saved colours and counts. After
 * that, GetPixelQuad turns world points into cells, PaintQuad changes one cell and redraws its
 * chunk, and SetColor fades tip cells with the zoom.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ColorZPixel
{
    /// <summary>
    /// The cells of the chunk-quad scene. Cell (x, y) spans local (x, y)..(x+1, y+1); the object is
    /// moved so the picture is centred on the origin. Cells are grouped in chunks of maxChunkSize
    /// squared, each drawn from one texture. A cell that shows its correct colour is finished and
    /// stays so: GetPixelQuad does not return it and PaintQuad leaves it alone.
    /// </summary>
    public class Pixel2dCellGenerator : MonoBehaviour
    {
        /// <summary>
        /// Cells per chunk side. Change it only before CreateCells, because chunk counts, texture
        /// sizes and cell lookup all divide by it.
        /// </summary>
        public int                                  maxChunkSize = 16;
        /// <summary>
        /// Indexed [chunkX, chunkY]; null until CreateCells, which GetPixelQuadNoJudge and
        /// GetPixelChunk check for.
        /// </summary>
        public PixelChunk[,]                        chunkArray;
        /// <summary>
        /// Keyed by colour index; remainingNum starts at the colour's cell count and CreateCells
        /// lowers it for recorded cells that are already correct.
        /// </summary>
        public Dictionary<int, PixelColor>          pixelColorsDic = new Dictionary<int, PixelColor>();

        /// <summary>
        /// Keyed by cell id; CreateCells reads it, so it must be set before that call to restore
        /// progress.
        /// </summary>
        public Dictionary<int, PaintRecordData>     paintRecordDic { get; set; } = new Dictionary<int, PaintRecordData>();

        /// <summary>
        /// Raised by PaintQuad with the colour index when a paint makes a cell finished.
        /// </summary>
        public event Action<int>                    haveNewFinishedPixel;

        private int                                 m_Columns;
        private int                                 m_Rows;
        /// <summary>
        /// Colours in pictureColors order, so a position in this list is a colour index.
        /// </summary>
        private List<Color>                         m_Colors = new List<Color>();
        /// <summary>
        /// Alpha factor for cells with showTip, set by SetColor.
        /// </summary>
        private float                               m_TipAlpha = 1f;

        public void CreateCells(PixelFileData data)
        {
            m_Columns = data.columns;
            m_Rows = data.rows;
            // Shifting by half the picture centres it on the parent's origin, while cells keep
            // local coordinates 0..columns and 0..rows.
            transform.localPosition = new Vector3(-m_Columns * 0.5f, -m_Rows * 0.5f, 0f);

            BoxCollider2D tCollider = GetComponent<BoxCollider2D>();
            if (tCollider == null)
            {
                tCollider = gameObject.AddComponent<BoxCollider2D>();
            }
            // The collider covers the whole picture; the offset puts its centre at the picture
            // centre in local space.
            tCollider.size = new Vector2(m_Columns, m_Rows);
            tCollider.offset = new Vector2(m_Columns * 0.5f, m_Rows * 0.5f);

            // Ceiling division: 40 columns with chunk size 16 give (40+15)/16 = 3 chunks, the last
            // one only partly used.
            chunkArray = new PixelChunk[(m_Columns + maxChunkSize - 1) / maxChunkSize, (m_Rows + maxChunkSize - 1) / maxChunkSize];
            for (int i = 0; i < chunkArray.GetLength(0); i++)
            {
                for (int j = 0; j < chunkArray.GetLength(1); j++)
                {
                    chunkArray[i, j] = CreateChunk(i, j);
                }
            }

            for (int ci = 0; ci < data.pictureColors.Count; ci++)
            {
                Color tColor = data.pictureColors[ci].color.ToColor();
                m_Colors.Add(tColor);

                PixelColor tPixelColor = new PixelColor();
                tPixelColor.colorIndex = ci;
                tPixelColor.totalNum = data.pictureColors[ci].dots.Count;
                // All cells start unfinished; cells restored as finished are subtracted below.
                tPixelColor.remainingNum = tPixelColor.totalNum;

                foreach (int dot in data.pictureColors[ci].dots)
                {
                    // A dot is y·columns + x: dot 700 with 40 columns is x 20, y 17, which with
                    // chunk size 16 lands in chunk (1,1) at place (4,1).
                    int tX = dot % m_Columns;
                    int tY = dot / m_Columns;
                    PixelQuad tQuad = new PixelQuad();
                    tQuad.id = dot;
                    tQuad.x = tX % maxChunkSize;
                    tQuad.y = tY % maxChunkSize;
                    tQuad.chunkX = tX / maxChunkSize;
                    tQuad.chunkY = tY / maxChunkSize;
                    tQuad.colorIndex = ci;
                    tQuad.correctColor = tColor;
                    // Places that no colour lists stay null and are drawn clear.
                    chunkArray[tQuad.chunkX, tQuad.chunkY].quads[tQuad.x, tQuad.y] = tQuad;
                    tPixelColor.allPixelQuads.Add(tQuad);
                }
                pixelColorsDic[ci] = tPixelColor;
            }

            // Recorded cells start with their recorded colour; correct ones are already counted off.
            foreach (PaintRecordData tRecord in paintRecordDic.Values)
            {
                PixelQuad tQuad = GetPixelQuadNoJudge(tRecord.id % m_Columns, tRecord.id / m_Columns);
                // Records whose id falls outside the grid, whose colour index is unknown, or whose
                // cell has no colour are skipped.
                if (tQuad == null || tRecord.ci < 0 || tRecord.ci >= m_Colors.Count)
                {
                    continue;
                }
                tQuad.curColor = m_Colors[tRecord.ci];
                if (tQuad.isFinished)
                {
                    // Only cells whose restored colour equals their correct one are counted off.
                    pixelColorsDic[tQuad.colorIndex].remainingNum--;
                }
            }

            // Textures are written once after all records, not once per record.
            foreach (PixelChunk tChunk in chunkArray)
            {
                UpdateChunkColor(tChunk);
            }
        }

        /// <summary>
        /// Selection tips fade out as the camera zooms out (percent 0 = zoomed in, 1 = zoomed out).
        /// </summary>
        public void SetColor(float percent)
        {
            m_TipAlpha = Mathf.Clamp01(1f - percent);
            if (chunkArray == null)
            {
                return;
            }
            // A chunk is redrawn only if it holds a tip cell; the break stops at the first one,
            // because the redraw covers the whole chunk.
            foreach (PixelChunk tChunk in chunkArray)
            {
                foreach (PixelQuad tQuad in tChunk.quads)
                {
                    if (tQuad != null && tQuad.showTip)
                    {
                        UpdateChunkColor(tChunk);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The unfinished cell under a world point, or null.
        /// </summary>
        public PixelQuad GetPixelQuad(Vector2 worldPoint)
        {
            Vector3 tLocal = transform.InverseTransformPoint(worldPoint);
            // Flooring the local point gives the cell, since cell (x, y) spans x..x+1.
            PixelQuad tQuad = GetPixelQuadNoJudge(Mathf.FloorToInt(tLocal.x), Mathf.FloorToInt(tLocal.y));
            return tQuad != null && !tQuad.isFinished ? tQuad : null;
        }

        public PixelQuad GetPixelQuadNoJudge(int x, int y)
        {
            if (chunkArray == null || x < 0 || x >= m_Columns || y < 0 || y >= m_Rows)
            {
                return null;
            }
            // Splits grid coordinates into a chunk index and a place inside it; (20,17) with size
            // 16 is chunk (1,1), place (4,1).
            return chunkArray[x / maxChunkSize, y / maxChunkSize].quads[x % maxChunkSize, y % maxChunkSize];
        }

        public PixelChunk GetPixelChunk(int chunkX, int chunkY)
        {
            if (chunkArray == null || chunkX < 0 || chunkX >= chunkArray.GetLength(0) || chunkY < 0 || chunkY >= chunkArray.GetLength(1))
            {
                return null;
            }
            return chunkArray[chunkX, chunkY];
        }

        /// <summary>
        /// Finished cells are never repainted, and painting clears the tip. Pass updateChunk false
        /// to paint many cells, then call UpdateChunkColor once per chunk.
        /// </summary>
        public void PaintQuad(PixelQuad quad, Color color, bool updateChunk = true)
        {
            if (quad == null || quad.isFinished)
            {
                return;
            }

            quad.curColor = color;
            quad.showTip = false;

            // Finished cells returned above, so this fires only when this paint made the cell
            // correct.
            if (quad.isFinished && haveNewFinishedPixel != null)
            {
                haveNewFinishedPixel(quad.colorIndex);
            }

            if (updateChunk)
            {
                UpdateChunkColor(chunkArray[quad.chunkX, quad.chunkY]);
            }
        }

        /// <summary>
        /// Rewrites all maxChunkSize² texels, so empty places become clear and tip cells get their
        /// alpha scaled by the zoom factor; Apply uploads the texture once per call.
        /// </summary>
        public void UpdateChunkColor(PixelChunk chunk)
        {
            for (int x = 0; x < maxChunkSize; x++)
            {
                for (int y = 0; y < maxChunkSize; y++)
                {
                    PixelQuad tQuad = chunk.quads[x, y];
                    Color tColor = tQuad == null ? Color.clear : tQuad.curColor;
                    if (tQuad != null && tQuad.showTip)
                    {
                        tColor.a *= m_TipAlpha;
                    }
                    chunk.texture.SetPixel(x, y, tColor);
                }
            }
            chunk.texture.Apply();
        }

        /// <summary>
        /// The index into pictureColors of a colour, or -1 (e.g. for the clear colour).
        /// </summary>
        public int GetIndexByColor(Color color)
        {
            // Returns the first match, so duplicate colours map to the lower index.
            for (int i = 0; i < m_Colors.Count; i++)
            {
                if (m_Colors[i].SameColor(color))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Each chunk gets a point-filtered texture and a child sprite at one pixel per unit with a
        /// bottom-left pivot, so texel (x, y) covers local cell (chunkX·size + x, chunkY·size + y).
        /// </summary>
        private PixelChunk CreateChunk(int chunkX, int chunkY)
        {
            PixelChunk tChunk = new PixelChunk();
            tChunk.chunkX = chunkX;
            tChunk.chunkY = chunkY;
            tChunk.quads = new PixelQuad[maxChunkSize, maxChunkSize];
            tChunk.texture = new Texture2D(maxChunkSize, maxChunkSize, TextureFormat.RGBA32, false);
            tChunk.texture.filterMode = FilterMode.Point;

            GameObject tObject = new GameObject("Chunk_" + chunkX + "_" + chunkY);
            tObject.transform.SetParent(transform);
            tObject.transform.localPosition = new Vector3(chunkX * maxChunkSize, chunkY * maxChunkSize, 0f);
            tObject.AddComponent<SpriteRenderer>().sprite = Sprite.Create(tChunk.texture,
                new Rect(0, 0, maxChunkSize, maxChunkSize), Vector2.zero, 1f);
            return tChunk;
        }
    }
}
