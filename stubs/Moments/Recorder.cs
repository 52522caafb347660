// Stand-in for Moments' GIF Recorder: nothing is recorded or saved.
using UnityEngine;

namespace Moments
{
    public class Recorder : MonoBehaviour
    {
        public void Pause() { }
        public void Save() { }
    }
}
