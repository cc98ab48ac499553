/*
 * Records frames from recordCam into a video through the VideoConverter component on the same
 * object. InitVideoConverter makes textures and, outside the macOS editor, names the output file
 * and asks for Android write permission in a coroutine. Only after permission passes does that
 * coroutine resize the textures, set up the converter and fix the frame rates. Each TakeShot
 * renders the camera, reads the pixels into recordTex, encodes a PNG and passes it on with a
 * rising index. SaveVideoFile finishes the video and restores the rates; CreateVideoFinished,
 * whose name is given to the converter, passes the path to createVideoEndEvent.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using ZenmeNia;

[RequireComponent(typeof(tw.com.championtek.VideoConverter))]
public class TallenorVideoGenerator : MonoBehaviour
{
	public Camera recordCam;

	public Texture2D recordTex;

	public RenderTexture curRenderTex;

	private tw.com.championtek.VideoConverter curVideoConverter ;
	bool saveToCameraRoll = false ;

	private string videoFileName = string.Empty;

	/// <summary>
	/// Frame index for the converter; TakeShot increases it on every call, even when no frame is
	/// sent.
	/// </summary>
	int indicator = 0;
	//-----------------------------------------------------
	private int imageWidth = 480;
	private int imageHeight = 480;
	/// <summary>
	/// The same value drives Application.targetFrameRate and Time.captureFramerate during
	/// recording, so game time moves 1/20 s per frame.
	/// </summary>
	private int frameRate = 20;

	private int videoFileType = 7;
	private int videoCodeType = 8;
	private int videoPixelFormat = 16;
	//-----------------------------------------------------
	public Action<string> createVideoEndEvent ;

	TabtaleSuperCasual.CreateMP4Service videoService;
	/// <summary>
	/// Rates saved before recording so that SaveVideoFile can restore them.
	/// </summary>
	int curFrameRate;
	int curTimeRate;
	/// <summary>
	/// Set only by the permission callback; TakeShot and SaveVideoFile skip converter work while it
	/// is false.
	/// </summary>
	private bool haveAndroidWritePermission;

	void Start()
	{
		
	}

	void OnDestroy()
	{
		ClearAsset();
	}

	public void ClearAsset(){
		if(recordTex != null)
		{
			GameObject.Destroy(recordTex);
			recordTex = null;
		}
		if(curRenderTex != null)
		{
			// Release frees the GPU memory before the object itself is destroyed.
			curRenderTex.Release();
			GameObject.Destroy(curRenderTex);
			curRenderTex = null;
		}
	}

	public void InitVideoConverter(string pItemName)
    {
		// Textures from an earlier call are freed first, so repeated calls do not pile them up.
		ClearAsset();
		videoService = GetComponent<TabtaleSuperCasual.CreateMP4Service>();
		curVideoConverter = GetComponent<tw.com.championtek.VideoConverter>();
		recordTex = new Texture2D(imageWidth, imageHeight, TextureFormat.RGBA32, false);
		curRenderTex = new RenderTexture(imageWidth, imageHeight, 24);
		curRenderTex.antiAliasing = 4;

		// In the macOS editor setup stops here, with no file name and no permission request.
		if(Application.platform == RuntimePlatform.OSXEditor) {
			return;
		}
            videoFileName = "ColorZ" + System.DateTime.Now.ToString("_yyyyMMdd_HHmmss")+".mp4";
		StartCoroutine(CheckAndroidPermission());
	}

	IEnumerator CheckAndroidPermission()
    {
        TallenorPluginManager pluginManager = TallenorMainController.PluginManager;
        yield return pluginManager.StartCoroutine(pluginManager.RequestPermission("android.permission.WRITE_EXTERNAL_STORAGE",
                GameLocalization.Get("txt_permission_write"), (bool passed) =>
                {
					// Only a pass sets the flag; a refusal leaves its previous value.
					if(passed){
                        haveAndroidWritePermission = passed;
					}
                    Debug.LogError("XXXXXX pass " + passed);
                    return;
                }));
		

        // Without permission the coroutine stops here, leaving the textures and converter as they
        // were.
        if (haveAndroidWritePermission == false)
            yield break;

		CanvasScaler pScaler = GetComponentInChildren<CanvasScaler>(true);
		if(pScaler != null) {
			RectTransform rt = pScaler.GetComponent<RectTransform>();
			// 40% of the canvas rect, so a 1080x1920 canvas gives 432x768; with no CanvasScaler
			// child the 480 defaults stay.
			imageWidth = (int)(rt.rect.width * 0.4f);
			imageHeight = (int)(rt.rect.height * 0.4f);
		}

        // These new textures replace the ones made in InitVideoConverter, which are released first.
        ClearAsset();
        // RGB24, unlike the first texture's RGBA32, so the encoded PNGs have no alpha.
        recordTex = new Texture2D (imageWidth, imageHeight, TextureFormat.RGB24, false);
        curRenderTex = new RenderTexture (imageWidth, imageHeight, 24);
        curRenderTex.antiAliasing = 4;

        curVideoConverter.InitVars(gameObject.name, "CreateVideoFinished",videoFileName, string.Empty, imageWidth, imageHeight, frameRate, false, saveToCameraRoll);
                
        // Current rates are saved before both are forced to frameRate, so capture runs at a fixed
        // time step.
        curFrameRate = Application.targetFrameRate;
        curTimeRate = Time.captureFramerate;
        Application.targetFrameRate = frameRate;
        Time.captureFramerate = frameRate;
    }

	public string curVideoFile{
		get { return videoFileName; }
	}

	public void TakeShot()
	{
		// No frame is sent in the macOS editor or without permission, but indicator still
		// increases.
		if(Application.platform != RuntimePlatform.OSXEditor && haveAndroidWritePermission){
			byte[] bytes = GetShotTexture();
			curVideoConverter.ConvertImageToVideo(bytes, indicator);
		}
		indicator++;
	}

	public Texture2D GetScreenShotTex(){
		return GetScreenShotTex(imageWidth, imageHeight);
	}
	public Texture2D GetScreenShotTex(int pWidth, int pHeight){
	
		RenderTexture oldActive = RenderTexture.active;
		RenderTexture.active = curRenderTex;
		recordCam.targetTexture = curRenderTex;
		recordCam.Render();

		// Copies pWidth by pHeight pixels from the bottom-left of the active render texture into
		// recordTex at (0,0).
		recordTex.ReadPixels(new Rect(0, 0, pWidth, pHeight), 0, 0);
		recordTex.Apply();

		recordCam.targetTexture = null;
		// Clearing targetTexture and restoring the previous active texture stops later rendering
		// from writing into curRenderTex.
		RenderTexture.active = oldActive;
		// Returns the shared recordTex, so the next shot overwrites the pixels a caller holds.
		return recordTex;
	}

	private byte[] GetShotTexture()
	{
		GetScreenShotTex();
		byte[] bytes = recordTex.EncodeToPNG();
		return bytes;
	}

	public void SetFirstImage(Color pBgColor){
		if(Application.platform == RuntimePlatform.OSXEditor){
			return ;
		}
	}

	public void StartRecord()
	{
		if(Application.platform == RuntimePlatform.OSXEditor) {
			return ;
		}
	}

	public void StopRecord()
	{
		// Only frees the textures; the converter is not finished here.
		ClearAsset();
	}

	public void SaveVideoFile(){
		if(Application.platform == RuntimePlatform.OSXEditor) {
			// In the editor a placeholder path goes straight to listeners and no video is made.
			CreateVideoFinished("xxxx");
			return ;
        }
        if(haveAndroidWritePermission){
            // The rates are restored only in this branch, which matches the only case that changed
            // them.
            curVideoConverter.ConvertImagesFinished();
            Application.targetFrameRate = curFrameRate;
            Time.captureFramerate = curTimeRate;
        }
	}

	public void CleanData(){
		if(Application.platform == RuntimePlatform.OSXEditor) {
			return ;
		}

	}

	public void CreateVideoFinished(string videoPath)
	{
		if( createVideoEndEvent != null){
			createVideoEndEvent(videoPath);
		}
	}
}
