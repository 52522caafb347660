/*
 * Restores the scale captured in Awake whenever gameReset fires while enabled; TweenIn shows the
 * dfSprite and scales it to one over the given time.
 */
using UnityEngine;
using DG.Tweening;

public class LogoInTweenHelper : MonoBehaviour {
    Vector3 initialScale;
    void Awake() {
        initialScale = transform.localScale;
    }

    void OnEnable() {
        GameEvents.gameReset += GameReset;
    }
    void OnDisable() {
        GameEvents.gameReset -= GameReset;
    }

    void GameReset() {
        transform.localScale = initialScale;
    }

    public void TweenIn(float scaleUpTime) {
        if (!GetComponent<dfSprite>().IsVisible) {
            GetComponent<dfSprite>().IsVisible = true;
        }
        transform.DOScale(Vector3.one, scaleUpTime);
    }

}
