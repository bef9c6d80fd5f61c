/*
 * Plays a video file from the streaming assets folder inside a canvas group that is shown only
 * while playing and hidden again when closed or when playback ends.
 */
using UnityEngine;
using UnityEngine.Video;

public class VideoController : MonoBehaviour
{
    private string videoName = "Obrevel-Video.mp4";
    private VideoPlayer thisPlayer;

    public CanvasGroup thisCV;

    private void Start()
    {
        thisPlayer = GetComponent<VideoPlayer>();
        thisPlayer.url = Application.streamingAssetsPath + "/" + videoName;
        // Reaching the end of the clip calls CloseVideo, hiding the canvas without user action.
        thisPlayer.loopPointReached += DoAtEnd;

        // Starts hidden and stopped, so the overlay does not block input until OpenVideo runs.
        CloseVideo();
    }

    private void DoAtEnd(VideoPlayer vp)
    {
        CloseVideo();
    }

    public void CloseVideo()
    {
        ChangeCV(thisCV, false);
        thisPlayer.Stop();
    }

    public void OpenVideo()
    {
        ChangeCV(thisCV, true);
        thisPlayer.Play();
    }

    private void ChangeCV(CanvasGroup cv, bool show)
    {
        if (show)
        {
            cv.alpha = 1f;
            cv.blocksRaycasts = true;
            cv.interactable = true;
        }
        else
        {
            cv.alpha = 0f;
            cv.blocksRaycasts = false;
            cv.interactable = false;
        }
    }
}
