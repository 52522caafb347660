/*
 * Slides a back button and a continue button on and off screen by filling in four vector tweens
 * from the buttons' layout positions. Setup waits one frame and then places each button's
 * off-screen point two button heights away, with each in-tween starting where its out-tween ends.
 * SetUpMainMenuButtons reads those start points, so it expects Setup's frame to have passed. The
 * other public methods only play tweens and toggle visibility.
 */
using UnityEngine;
using System.Collections;
using MEC;
using System.Collections.Generic;

public class GenericButtonPositions : MonoBehaviour {
    public dfButton btnBack;
    public dfButton btnContinue;
    Vector3 backButtonOrigPos;
    Vector3 contButtonOrigPos;
    public dfTweenVector3 btnBackTweenIn;
    public dfTweenVector3 btnContTweenIn;
    public dfTweenVector3 btnBackTweenOut;
    public dfTweenVector3 btnContTweenOut;

    /// <summary>
    /// Set by the first SetUpMainMenuButtons call so that the original positions are captured once
    /// only.
    /// </summary>
    bool positionsSet;

    void Start() {
        Timing.RunCoroutine(Setup());

    }

    IEnumerator<float> Setup() {
        // Waits one frame so that the buttons' Position and Height reflect their laid-out values
        // before the off-screen points are derived.
        yield return Timing.WaitForOneFrame;
        btnContinue.ZOrder = btnBack.ZOrder;
        //Tweens OUT
        btnContTweenOut.EndValue = new Vector2(
            btnContinue.Position.x,
            btnContinue.Position.y - (btnContinue.Height * 2)
        );
        
        //Tweens IN
        btnContTweenIn.StartValue = btnContTweenOut.EndValue;


        // The back button leaves in the opposite vertical direction from the continue button; for
        // example, at y 100 with height 40, its out-end is at y 180.
        btnBackTweenOut.EndValue = new Vector2(
            btnBack.Position.x,
            btnBack.Position.y + (btnBack.Height * 2)
        );
        
        btnBackTweenIn.StartValue = btnBackTweenOut.EndValue;

    }

    //Used for main menus
    public void SetUpMainMenuButtons() {
        // Later calls skip this block, because after an out-tween the button sits at its
        // off-screen point, and capturing that position again would make the in-tween end off
        // screen.
        if (!positionsSet)
        {
            backButtonOrigPos = new Vector3(btnBack.Position.x, btnBack.Position.y, 0);
            contButtonOrigPos = new Vector3(btnContinue.Position.x, btnContinue.Position.y, 0);

            // Moves the button to its off-screen start so that the in-tween begins from there.
            btnBack.Position = new Vector3(btnBackTweenIn.StartValue.x, btnBackTweenIn.StartValue.y, 0);
            btnBackTweenIn.EndValue = backButtonOrigPos;
            btnBackTweenOut.StartValue = backButtonOrigPos;
            btnBackTweenOut.EndValue = btnBackTweenIn.StartValue;
        
            btnContinue.Position = new Vector3(btnContTweenIn.StartValue.x, btnContTweenIn.StartValue.y, 0);
            btnContTweenIn.EndValue = contButtonOrigPos;
            btnContTweenOut.StartValue = contButtonOrigPos;
            btnContTweenOut.EndValue = btnContTweenIn.StartValue;
            positionsSet = true;
        }

        btnBack.IsVisible = true;
        btnBackTweenIn.Play();

    }

    public void ContButtonIn() {
        btnContinue.IsInteractive = true;
        btnContinue.IsVisible = true;
        btnContTweenIn.Play();
    }

    public void ContButtonOut() {

        btnContTweenOut.Play();
    }

    public void ContOutTweenDone() {
        btnContinue.IsInteractive = true;
        btnContinue.IsVisible = true;

    }

    public void PlayBackTween() {
        btnBack.IsVisible = true;
        btnBackTweenIn.Play();

    }
}
