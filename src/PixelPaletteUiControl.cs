using System;
using System.Collections.Generic;
using Game;
using UnityEngine;
using ZenmeNia;

/// <summary>
/// The 2D palette. Colour buttons go under a scrolled "Content" child, named "Palette_" + shown number
/// (index + offset); the bucket ("Palette_Pot") and eraser ("Palette_Clear") sit beside it. Each button
/// carries a TallenorUINormalButton with that key. When the selected colour runs out,
/// GlobalData.checkPaleteBtnSignal gets its place among the palette's buttons, so the scene moves on.
/// </summary>
public class PixelPaletteUiControl : MonoBehaviour
{
    private Transform                               m_Content;
    private Dictionary<int, PalettePixelButton>     m_ColorButtons = new Dictionary<int, PalettePixelButton>();
    private PalettePixelButton                      m_SelectedButton;
    private TallenorUIButtonClickSignal             m_ClickSignal;

    private void Awake()
    {
        m_Content = new GameObject("Content").transform;
        m_Content.SetParent(transform);
        // The eraser's colour must be white: the sprite scene stores cleared cells as white.
        CreateButton("Palette_Pot", transform, new PalettePixelButtonData(PixelDrawMode.DrawPot, Color.white, 0));
        CreateButton("Palette_Clear", transform, new PalettePixelButtonData(PixelDrawMode.Clear, Color.white, 0));

        m_ClickSignal = TallenorRoot.GetInstance<TallenorUIButtonClickSignal>();
        m_ClickSignal.AddListener(OnUIButtonClick);
    }

    private void OnDestroy()
    {
        m_ClickSignal.RemoveListener(OnUIButtonClick);
    }

    public void AddPaletteButton(int index, Color color, int offset)
    {
        m_ColorButtons[index] = CreateButton("Palette_" + (index + offset), m_Content,
            new PalettePixelButtonData(PixelDrawMode.Draw, color, index));
    }

    public void SetRemainingPixels(int index, int count)
    {
        PalettePixelButton tButton;
        if (m_ColorButtons.TryGetValue(index, out tButton))
        {
            tButton.remainingPixels = count;
        }
    }

    public void UpdateRemainingPixels(int index, int count)
    {
        PalettePixelButton tButton;
        if (!m_ColorButtons.TryGetValue(index, out tButton))
        {
            return;
        }
        tButton.remainingPixels = count;

        if (count == 0 && tButton == m_SelectedButton)
        {
            int tPlace = Array.IndexOf(GetComponentsInChildren<PalettePixelButton>(), tButton);
            TallenorRoot.GetInstance<GameGlobalData>().checkPaleteBtnSignal.Dispatch(tPlace);
        }
    }

    /// <summary>
    /// Selects the first colour that still has cells left.
    /// </summary>
    public void SetCurrentButton()
    {
        foreach (PalettePixelButton tButton in m_ColorButtons.Values)
        {
            if (tButton.remainingPixels > 0)
            {
                tButton.ClickButtonUi();
                return;
            }
        }
    }

    public void SetSelected(PalettePixelButton button)
    {
        m_SelectedButton = button;
    }

    private void OnUIButtonClick(TallenorUINormalButton button)
    {
        PalettePixelButton tButton = button.GetComponent<PalettePixelButton>();
        if (tButton != null && tButton.palette == this)
        {
            tButton.ClickButtonUi();
        }
    }

    private PalettePixelButton CreateButton(string key, Transform parent, PalettePixelButtonData data)
    {
        GameObject tObject = new GameObject(key);
        tObject.transform.SetParent(parent);
        tObject.AddComponent<TallenorUINormalButton>().ButtonKey = key;

        PalettePixelButton tButton = tObject.AddComponent<PalettePixelButton>();
        tButton.m_Data = data;
        tButton.palette = this;
        return tButton;
    }
}
