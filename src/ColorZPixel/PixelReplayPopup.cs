/*
 * Plays back a drawing. Awake creates a disabled camera if none is assigned, finds or adds the
 * video generator, builds the Finished object and the hidden back button, and listens for button
 * clicks. Start shows Finished when textFinished is set and runs Replay, which needs pixelFileData
 * and cellGenerator set before then. Replay paints each record's cell into a blank texture in
 * batches and captures a frame per batch. It then stops and saves the video and shows the back
 * button; the saved path comes back later through createVideoEndEvent into videoPath.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZenmeNia;

namespace ColorZPixel
{
    /// <summary>
    /// Replay of the chunk-quad scene (prefab "PixelReplayPopup"): draws the recorded cells one after
    /// another into its own texture, seen by modelCamera, while a TallenorVideoGenerator records the
    /// frames. "ReplayBack" closes it.
    /// </summary>
    public class PixelReplayPopup : MonoBehaviour
    {
        public Pixel2dCellGenerator         cellGenerator;
        public PixelFileData                pixelFileData;
        /// <summary>
        /// Read in Start, so set it before the first frame.
        /// </summary>
        public bool                         textFinished;
        public Camera                       modelCamera;
        /// <summary>
        /// Unset until the generator reports the saved file.
        /// </summary>
        public string                       videoPath;

        /// <summary>
        /// Raised after the back button has destroyed the popup.
        /// </summary>
        public event Action                 OnClose;

        private TallenorVideoGenerator      m_VideoGenerator;
        private GameObject                  m_FinishedText;
        private GameObject                  m_CloseButton;
        private TallenorUIButtonClickSignal m_ClickSignal;

        private void Awake()
        {
            if (modelCamera == null)
            {
                // Rendered by hand only, so it is kept disabled and never taken for Camera.main.
                modelCamera = CreateChild("ModelCamera").AddComponent<Camera>();
                modelCamera.orthographic = true;
                modelCamera.enabled = false;
            }
            m_VideoGenerator = GetComponentInChildren<TallenorVideoGenerator>(true);
            if (m_VideoGenerator == null)
            {
                m_VideoGenerator = gameObject.AddComponent<TallenorVideoGenerator>();
            }
            m_VideoGenerator.createVideoEndEvent += OnCreateVideoEnd;

            m_FinishedText = CreateChild("Finished");
            m_CloseButton = CreateChild("ReplayBack");
            // The click signal passes the pressed button, which OnUIButtonClick matches by its
            // game object.
            m_CloseButton.AddComponent<TallenorUINormalButton>().ButtonKey = "ReplayBack";
            // Hidden until the replay has been saved.
            m_CloseButton.SetActive(false);

            m_ClickSignal = TallenorRoot.GetInstance<TallenorUIButtonClickSignal>();
            m_ClickSignal.AddListener(OnUIButtonClick);
        }

        private void Start()
        {
            m_FinishedText.SetActive(textFinished);
            StartCoroutine(Replay());
        }

        private void OnDestroy()
        {
            m_ClickSignal.RemoveListener(OnUIButtonClick);
        }

        private IEnumerator Replay()
        {
            int tColumns = pixelFileData.columns;
            Texture2D tTexture = new Texture2D(tColumns, pixelFileData.rows, TextureFormat.RGBA32, false);
            tTexture.filterMode = FilterMode.Point;
            // A new Color32 array holds only zeros, so the texture starts fully transparent.
            tTexture.SetPixels32(new Color32[tColumns * pixelFileData.rows]);
            tTexture.Apply();

            GameObject tPicture = CreateChild("ReplayPicture");
            tPicture.transform.localPosition = new Vector3(0f, 0f, 10f);
            tPicture.AddComponent<SpriteRenderer>().sprite = Sprite.Create(tTexture,
                new Rect(0, 0, tColumns, pixelFileData.rows), new Vector2(0.5f, 0.5f), 1f);

            m_VideoGenerator.recordCam = modelCamera;
            m_VideoGenerator.InitVideoConverter("PixelReplay");
            // The converter is set up once the write permission is answered, a few frames later.
            yield return new WaitForSeconds(0.2f);
            m_VideoGenerator.StartRecord();

            // Cells are drawn in the order they were recorded, spread over about 60 frames.
            List<PaintRecordData> tRecords = new List<PaintRecordData>(cellGenerator.paintRecordDic.Values);
            // 600 records give 10 cells per frame over 60 frames; fewer than 60 records give one
            // cell per frame.
            int tPerFrame = Math.Max(1, tRecords.Count / 60);
            for (int i = 0; i < tRecords.Count; i++)
            {
                // Record ids split back into x and y the same way dots do.
                int tX = tRecords[i].id % tColumns;
                int tY = tRecords[i].id / tColumns;
                PixelQuad tQuad = cellGenerator.GetPixelQuadNoJudge(tX, tY);
                if (tQuad != null)
                {
                    // Uses the cell's current colour rather than the record's ci.
                    tTexture.SetPixel(tX, tY, tQuad.curColor);
                }
                // After every tPerFrame cells the texture is uploaded, a frame is captured, and
                // the coroutine waits one frame.
                if ((i + 1) % tPerFrame == 0)
                {
                    tTexture.Apply();
                    m_VideoGenerator.TakeShot();
                    yield return null;
                }
            }
            // The final upload and shot catch any cells left after the last full batch.
            tTexture.Apply();
            m_VideoGenerator.TakeShot();
            yield return null;

            m_VideoGenerator.StopRecord();
            m_VideoGenerator.SaveVideoFile();
            m_CloseButton.SetActive(true);
        }

        private void OnCreateVideoEnd(string path)
        {
            videoPath = path;
        }

        private void OnUIButtonClick(TallenorUINormalButton button)
        {
            if (button.gameObject == m_CloseButton)
            {
                // Destroy takes effect at the end of the frame, so OnClose still runs in this
                // call.
                Destroy(gameObject);
                OnClose?.Invoke();
            }
        }

        private GameObject CreateChild(string name)
        {
            GameObject tObject = new GameObject(name);
            tObject.transform.SetParent(transform);
            return tObject;
        }
    }
}
