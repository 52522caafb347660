/*
 * Empty abstract MonoBehaviour base; Unity cannot attach it directly as a component.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine.UI;


public abstract class Entity : MonoBehaviour
{
    
}
