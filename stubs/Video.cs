// Stand-in for UnityEngine.Video (no engine on this machine; a video is prepared and finished at once).
namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPrepared = true;
            isPlaying = false;
        }
    }
}
