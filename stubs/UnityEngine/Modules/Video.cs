// Stand-in for UnityEngine.Video: a VideoPlayer with no decoder; a clip of unknown length ends on the first frame it plays.
namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

    public class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        bool preparing;

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;
        public string url { get; set; }
        public double length { get; set; }
        public double time { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Unlike Unity, which prepares asynchronously, this fires prepareCompleted on the next
        /// Update after Prepare or Play.
        /// </summary>
        public void Prepare() { if (!isPrepared) preparing = true; }
        public void Play() { Prepare(); isPlaying = true; }

        void Update()
        {
            if (preparing)
            {
                preparing = false;
                isPrepared = true;
                prepareCompleted?.Invoke(this);
            }
            if (isPlaying && isPrepared)
            {
                time += Time.deltaTime;
                if (time >= length)
                {
                    isPlaying = false;
                    loopPointReached?.Invoke(this);
                }
            }
        }
    }
}
