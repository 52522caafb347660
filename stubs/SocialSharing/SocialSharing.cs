// Stand-in for the SocialSharing plugin component: nothing is shared.
using UnityEngine;

public class SocialSharing : MonoBehaviour { }
