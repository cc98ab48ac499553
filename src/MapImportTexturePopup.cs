using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game;
using LitJson;
using UnityEngine;

/// <summary>
/// Imports a photo from the device's album as a 2D pixel picture. ImportAlbum asks the album for a
/// photo; a cancel just closes. The photo is scaled down to at most maxGridSize cells on its long
/// side, keeping its shape, and its colours are reduced to at most maxColorCount. The picture file
/// (dot = y * columns + x) and its grey picture (one texel per cell) are written under
/// persistentDataPath, the picture joins the import list, and once closed it is opened.
/// </summary>
public class MapImportTexturePopup : GameGenericPopupBase
{
    public int maxGridSize = 32;
    public int maxColorCount = 12;

    [Inject]
    public GameGlobalData globalData { get; set; }

    private VoxelItemHolder m_NewHolder;

    protected override void AddListeners()
    {
        base.AddListeners();
        EtceteraAndroidManager.albumChooserSucceededEvent += OnAlbumChooserSucceeded;
        EtceteraAndroidManager.albumChooserCancelledEvent += CloseBtnClick;
    }

    protected override void RemoveListeners()
    {
        EtceteraAndroidManager.albumChooserSucceededEvent -= OnAlbumChooserSucceeded;
        EtceteraAndroidManager.albumChooserCancelledEvent -= CloseBtnClick;
        base.RemoveListeners();
    }

    protected override void OnButtonClickWithButtonName(string buttonName)
    {
        if (buttonName == "ImportAlbum")
        {
            EtceteraAndroid.promptForPictureFromAlbum("importImage");
            return;
        }
        base.OnButtonClickWithButtonName(buttonName);
    }

    protected override void ClosePopup()
    {
        base.ClosePopup();
        if (m_NewHolder != null)
        {
            globalData.importNewPixelSignal.Dispatch(m_NewHolder);
            m_NewHolder = null;
        }
    }

    private void OnAlbumChooserSucceeded(string pImagePath)
    {
        Texture2D pPhoto = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        if (File.Exists(pImagePath) && pPhoto.LoadImage(File.ReadAllBytes(pImagePath)))
        {
            m_NewHolder = CreatePixelPicture(pPhoto);
            globalData.AddNewImportPixel(m_NewHolder);
        }
        Destroy(pPhoto);
        CloseBtnClick();
    }

    private VoxelItemHolder CreatePixelPicture(Texture2D pPhoto)
    {
        float pScale = Mathf.Clamp01((float)maxGridSize / System.Math.Max(pPhoto.width, pPhoto.height));
        int pColumns = Mathf.Clamp(Mathf.RoundToInt(pPhoto.width * pScale), 1, maxGridSize);
        int pRows = Mathf.Clamp(Mathf.RoundToInt(pPhoto.height * pScale), 1, maxGridSize);

        // Each cell is the mean of the photo's pixels it covers; the cells are grouped by their colour
        // at four levels a channel, and the most used groups' means become the palette.
        Color[] pCells = new Color[pColumns * pRows];
        var pGroups = new Dictionary<int, List<Color>>();
        for (int y = 0; y < pRows; y++)
        {
            for (int x = 0; x < pColumns; x++)
            {
                Color pCell = MeanColor(pPhoto, x * pPhoto.width / pColumns, (x + 1) * pPhoto.width / pColumns,
                    y * pPhoto.height / pRows, (y + 1) * pPhoto.height / pRows);
                Color32 pCell32 = pCell;
                int pKey = (pCell32.r >> 6) * 16 + (pCell32.g >> 6) * 4 + (pCell32.b >> 6);
                if (!pGroups.ContainsKey(pKey))
                {
                    pGroups.Add(pKey, new List<Color>());
                }
                pGroups[pKey].Add(pCell);
                pCells[y * pColumns + x] = pCell;
            }
        }
        List<Color> pPalette = pGroups.Values.OrderByDescending(g => g.Count).Take(maxColorCount)
            .Select(g => (Color)(Color32)new Color(g.Average(f => f.r), g.Average(f => f.g), g.Average(f => f.b))).ToList();

        var pFileData = new PixelFileData { columns = pColumns, rows = pRows };
        pFileData.pictureColors = pPalette.Select(f => new PictureColorData { color = ToHex(f) }).ToList();
        Texture2D pGrayTex = new Texture2D(pColumns, pRows, TextureFormat.RGB24, false);
        for (int pDot = 0; pDot < pCells.Length; pDot++)
        {
            Color pCell = pCells[pDot];
            int pIndex = pPalette.IndexOf(pPalette.OrderBy(f => (f.r - pCell.r) * (f.r - pCell.r) + (f.g - pCell.g) * (f.g - pCell.g) + (f.b - pCell.b) * (f.b - pCell.b)).First());
            pFileData.pictureColors[pIndex].dots.Add(pDot);
            pGrayTex.SetPixel(pDot % pColumns, pDot / pColumns, pPalette[pIndex].ToGrayscale());
        }
        pFileData.pictureColors.RemoveAll(f => f.dots.Count == 0);

        string pName = "import_" + UnbiasedTime.Instance.Now().Ticks;
        var pHolder = new VoxelItemHolder
        {
            isImport = true,
            itemName = pName,
            itemType = 1,
            dateTime = UnbiasedTime.Instance.Now().ToString("s"),
            chunkNum = pCells.Length,
            colorNum = pFileData.pictureColors.Count,
            fileLocalPath = "/import/" + pName + ".json",
            iconLocalPath = "/import/" + pName + ".png",
        };
        Directory.CreateDirectory(Application.persistentDataPath + "/import");
        File.WriteAllText(Application.persistentDataPath + pHolder.fileLocalPath, JsonMapper.ToJson(pFileData, false));
        File.WriteAllBytes(Application.persistentDataPath + pHolder.iconLocalPath, pGrayTex.EncodeToPNG());
        Destroy(pGrayTex);
        return pHolder;
    }

    private static Color MeanColor(Texture2D pTex, int pX0, int pX1, int pY0, int pY1)
    {
        Color pSum = Color.clear;
        int pCount = 0;
        for (int x = pX0; x < pX1; x++)
        {
            for (int y = pY0; y < pY1; y++)
            {
                pSum += pTex.GetPixel(x, y);
                pCount++;
            }
        }
        return pSum * (1f / pCount);
    }

    private static string ToHex(Color32 pColor)
    {
        return string.Format("#{0:X2}{1:X2}{2:X2}", pColor.r, pColor.g, pColor.b);
    }
}
