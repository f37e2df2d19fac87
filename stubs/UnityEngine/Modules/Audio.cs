// Stand-in for UnityEngine's audio module: clips are named assets with no samples.
namespace UnityEngine
{
    public class AudioClip : Object { }
}
