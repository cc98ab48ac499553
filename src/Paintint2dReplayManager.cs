/*
 * Builds a hidden replay overlay under this object in Awake, with loading, finished-mark and
 * button children. It wires the two replay buttons through the shared UI click signal. Callers
 * reset the overlay with InitUI, show it with EnableReplayLayer(true) and reveal the buttons with
 * PlayButtonAnim. A button click counts only while both the layer and its buttons are active; it
 * then hides the layer and raises OnClose. Both subscriptions made in Awake are removed in
 * OnDestroy.
 */
using System;
using System.Collections;
using Game;
using UnityEngine;
using ZenmeNia;

/// <summary>
/// The replay layer of the sprite scene. The scene replays the history while VideoGenerator records;
/// this layer shows the loading state and the buttons "ReplayBack" (back to painting, OnClose(true))
/// and "ReplayHome" (OnClose(false), then the map), and keeps the path of the finished video.
/// </summary>
public class Paintint2dReplayManager : MonoBehaviour
{
    public TallenorVideoGenerator       VideoGenerator;
    /// <summary>
    /// Set only by the generator's end event, and only to a non-empty path, so it keeps the last
    /// finished video.
    /// </summary>
    public string                       videoPath;

    public event Action<bool>           OnClose;

    private GameObject                  m_ReplayLayer;
    private GameObject                  m_Loading;
    private GameObject                  m_Buttons;
    private GameObject                  m_FinishedMark;
    private SpriteRenderer              m_PictureRenderer;
    private TallenorUIButtonClickSignal m_ClickSignal;

    private void Awake()
    {
        // A generator assigned in the inspector is kept; otherwise one is added so the
        // subscription below has a target.
        if (VideoGenerator == null)
        {
            VideoGenerator = gameObject.AddComponent<TallenorVideoGenerator>();
        }
        VideoGenerator.createVideoEndEvent += OnCreateVideoEnd;

        m_ReplayLayer = CreateChild("ReplayLayer", transform);
        m_Loading = CreateChild("Loading", m_ReplayLayer.transform);
        m_FinishedMark = CreateChild("Finished", m_ReplayLayer.transform);
        m_Buttons = CreateChild("ReplayButtons", m_ReplayLayer.transform);
        CreateChild("ReplayBack", m_Buttons.transform).AddComponent<TallenorUINormalButton>().ButtonKey = "ReplayBack";
        CreateChild("ReplayHome", m_Buttons.transform).AddComponent<TallenorUINormalButton>().ButtonKey = "ReplayHome";
        // The children keep their own active state while the layer is hidden, so InitUI resets
        // them before the layer is shown.
        m_ReplayLayer.SetActive(false);

        m_ClickSignal = TallenorRoot.GetInstance<TallenorUIButtonClickSignal>();
        m_ClickSignal.AddListener(OnUIButtonClick);
    }

    private void Start()
    {
        // Start runs after the scene's Awake calls, so a camera assigned there is kept; the main
        // camera is only a fallback.
        if (VideoGenerator.recordCam == null)
        {
            VideoGenerator.recordCam = Camera.main;
        }
    }

    private void OnDestroy()
    {
        m_ClickSignal.RemoveListener(OnUIButtonClick);
        if (VideoGenerator != null)
        {
            VideoGenerator.createVideoEndEvent -= OnCreateVideoEnd;
        }
    }

    public void InitUI()
    {
        SetLoadingActive(true);
        EnableReplayButton(false);
        m_FinishedMark.SetActive(false);
    }

    public void EnableReplayLayer(bool enable)
    {
        m_ReplayLayer.SetActive(enable);
    }

    public void EnableReplayButton(bool enable)
    {
        m_Buttons.SetActive(enable);
    }

    public void SetLoadingActive(bool active)
    {
        m_Loading.SetActive(active);
    }

    public void SetSpriteRenderer(SpriteRenderer renderer, Sprite sprite, Rect rect)
    {
        m_PictureRenderer = renderer;
        m_PictureRenderer.sprite = sprite;
    }

    /// <summary>
    /// The finished picture pops once (scale up by 10% and back over half a second).
    /// </summary>
    public IEnumerator InitAnimation()
    {
        if (m_PictureRenderer == null)
        {
            yield break;
        }

        Transform tTrans = m_PictureRenderer.transform;
        Vector3 tScale = tTrans.localScale;
        for (float t = 0f; t < 0.5f; t += Time.deltaTime)
        {
            tTrans.localScale = tScale * (1f + 0.1f * (float)Math.Sin(t / 0.5f * Math.PI));
            yield return null;
        }
        // The loop stops at the last frame before half a second, where the sine is not yet zero,
        // so the scale is reset exactly. For example, at t = 0.25 the factor is 1 + 0.1 * sin(pi /
        // 2) = 1.1.
        tTrans.localScale = tScale;
    }

    public void PlayButtonAnim(bool finished)
    {
        EnableReplayButton(true);
        m_FinishedMark.SetActive(finished);
    }

    private void OnCreateVideoEnd(string path)
    {
        if (!string.IsNullOrEmpty(path))
        {
            videoPath = path;
        }
    }

    private void OnUIButtonClick(TallenorUINormalButton button)
    {
        // Other buttons share this click signal, so a matching key alone is not enough; clicks
        // count only after PlayButtonAnim has shown the buttons on a visible layer.
        if (!m_ReplayLayer.activeSelf || !m_Buttons.activeSelf)
        {
            return;
        }

        if (button.ButtonKey == "ReplayBack")
        {
            Close(true);
        }
        else if (button.ButtonKey == "ReplayHome")
        {
            // OnClose handlers run before the map scene is requested.
            Close(false);
            TallenorMainController.EnterScene(TallenorSceneID.Map);
        }
    }

    private void Close(bool backToPainting)
    {
        EnableReplayLayer(false);
        OnClose?.Invoke(backToPainting);
    }

    private static GameObject CreateChild(string name, Transform parent)
    {
        GameObject tObject = new GameObject(name);
        tObject.transform.SetParent(parent);
        return tObject;
    }
}
