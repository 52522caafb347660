using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MEC;
using DG.Tweening;

public class MenuCameraPosition : MonoBehaviour {
	public dfSprite cameraCover;
	/// <summary>
	/// This is the DOMove duration in seconds, not a speed, so every pan takes 10 seconds whatever
	/// the distance.
	/// </summary>
	const float movementDuration = 10f;
    public float waitSecs = 4f;
    Vector3 camPos;
    Vector3 targetCamPos;
    public WizardTeleportArea area;
	Transform mainCamera;
	public Transform[] cameraPoints;
	public bool bCameraIntro = false; //Turning the menu intro camera off if the menu option has been selected
	public Transform boundsTester;
	bool firstTime = true;
	bool safePos = false;
	FollowCamera follow;
	internal bool fadingOut = false;

    TileFadeOut changeLevel;
    int currentLevel;
    bool testingLevel = false; //just for testing in the inspector


	void Start () {
		mainCamera = Camera.main.transform;
		follow = Camera.main.GetComponent<FollowCamera>();
        area = GameObject.FindGameObjectWithTag("GameField").GetComponent<WizardTeleportArea>();
	}
	public void StartMCP(){
        DLog.Log("Am I starting MCP?");
		//Only start MCP if skip start static bool is false
		if(!AppOptions.skipMainMenuStatic){
            DLog.Log("Yes I am");
            //If so then run the camera functions for the intro and random level location
            bCameraIntro = true;
			// The "CameraPosition" tag lets OnDisable kill this coroutine by name, the layer lets Stop kill it.
			Timing.RunCoroutine(CameraPosition(), gameObject.GetInstanceID(), "CameraPosition");
		}
	}
	//This stop the MenuCameraPosition from throwing errors when the coroutine AKA IEnumerator is still running
	void OnDisable(){
		Timing.KillCoroutines("CameraPosition");
	}
    void FindRandomPosition()
    {
		// This caps rejections of out-of-bounds targets at 11. After that, an out-of-bounds target
		// is accepted.
		int boundsRetries = 0; //to put a limit on the amount of times that the game loop tries to find a safe position for the camera
        if (area == null)
        {
            area = GameObject.FindGameObjectWithTag("GameField").GetComponent<WizardTeleportArea>();
        }
        if (follow == null)
        {
            follow = Camera.main.gameObject.GetComponent<FollowCamera>();
        }
		//Check for distance between the camera start pos and the end pos and if within 0.1 then set the end position equal to the start position
		//This is to stop the DOTween throwing errors when the positions are the same.
		int distanceChecks = 10; //To limit the amount of times the camera is checking
		// Setting the target equal to camPos makes the distance 0, so the outer loop body always
		// runs at least once.
		targetCamPos = camPos;
		while (Vector3.Distance(camPos, targetCamPos) < 0.1f || distanceChecks <= 10) {
			distanceChecks++;
			//To prevent the  level black level background image becoming visible and that the camera doesn't try to go out of bounds
			//there is a 2 check system where a while loop is used when the generated location is out of bounds.
			safePos = false; //the previous call left this true, so reset it for a new start position
			while (!safePos)
			{
				//First generate a random location within the length and height of the level.
				//This is decribed by the teleport area box collider in the level.
				camPos.x = Random.Range(area.teleportArea.xMin, area.teleportArea.xMax);
				camPos.y = Random.Range(area.teleportArea.yMin, area.teleportArea.yMax);
				camPos.z = -10; //The camera needs to be on the same z axis throughout the level.
				safePos = true; //close the loop unless the generated number is out of bounds.
				//Check if the random positions are within bounds that the FollowCamera.cs is using for the actual levels. 
				if (camPos.x > follow.xMax || camPos.x < follow.xMin || camPos.y > follow.yMax || camPos.y < follow.yMin)
				{
					safePos = false; //if one of these is true then the start position is being generated out of bounds.
				}
			}
			// This is cleared so that the target search loop below runs.
			safePos = false; //reset for second loop
			// The camera jumps here instantly, and the tween at the end then pans it to the
			// target.
			Camera.main.transform.position = camPos; //Cameras new position
			while (!safePos)
			{
				targetCamPos = cameraPoints[Random.Range(0, cameraPoints.Length)].position; //next generated positions needs to be checked as well.
				//Check the distance. If too close get a new random location
				while (Vector3.Distance(camPos, targetCamPos) < 1f) // If the target position is less than 1 unit distance away from the camPos then generate a new camera point as the movement itself 
				{                                                    //is too small to see.
					// This needs at least one camera point 1 unit or more from camPos and a
					// non-empty cameraPoints array. Otherwise the loop never ends or the index
					// fails.
					targetCamPos = cameraPoints[Random.Range(0, cameraPoints.Length)].position;
				}
				safePos = true;
				//Check if the random position is within bounds that the FollowCamera.cs is using for the actual levels. 
				//if not then generate a new position, but limit the amount that this can do before the camera is going to remain still
				//as it's awaiting a safePos (Position outside of bounds).
				if (targetCamPos.x > follow.xMax || targetCamPos.x < follow.xMin || targetCamPos.y > follow.yMax || targetCamPos.y < follow.yMin)
				{
					if (boundsRetries <= 10)
					{
						safePos = false;
						boundsRetries++;
					}
				}
			}
		}
			
			//Start a DOTween to move the camera to it's new position.
			Camera.main.transform.DOMove(targetCamPos, movementDuration)
				.SetEase(Ease.Linear);
    }
    IEnumerator<float> CameraPosition()
    {
		FindRandomPosition();
		DLog.Log("Itween camera add");
        while (bCameraIntro)
        {
			if (!firstTime) {
				//If not first time then check if camera make currently start another level or do a random camera movement
				if (!bCameraIntro)
					yield break;
				//Changing the level itself
				fadingOut = true;

				//Have to fade out the camera prior to the  level change
				DOTween.To(() => cameraCover.Opacity, x => cameraCover.Opacity = x, 1f, 1f).SetId(87);
				// This waits 1.5 s, half a second longer than the 1 s fade, so the cover is fully
				// opaque before the level changes.
				yield return Timing.WaitForSeconds(1.5f);

			}
			else {
				//If the first time then wait to reset in 4 seconds
				yield return Timing.WaitForSeconds(waitSecs);
			}

			//Movement to a new position after a suitable length of time.
			//check it's in bounds first.
			if (!firstTime)
				DOTween.Kill(87);
			if(!bCameraIntro)
				yield break;
			if (!firstTime)
			{
				// The integer Random.Range excludes its upper bound, so this gives 1 to 3. A level
				// change happens two times in three.
				int choice = Random.Range(1,4);

				if(choice > 1) {
				ChangeLevel();
				yield return Timing.WaitForSeconds(0.1f);
				FindRandomPosition(); //only if change level is chosen.
				} 
				else {
					FindRandomPosition();
				}

			}
			firstTime = false;

            fadingOut = false;
            //return the camera to full visibility
            DOTween.To(() => cameraCover.Opacity, x => cameraCover.Opacity = x, 0.75f, 1f).SetId(88);

            //The camera itself is waiting in this position for 8 seconds before moving again/changing the level
            for (int i = 0; i < 8; i++)
            {
                // This is checked every second, so stopping the intro ends the wait within a
                // second.
                if (!bCameraIntro)
                    yield break;
                yield return Timing.WaitForSeconds(1f);
            }
            if (!bCameraIntro)
                yield return Timing.WaitForOneFrame;
        }

    }
    public void ChangeLevel()
    {
        // This gives values 1 to 4. Rerolling until the value differs from currentLevel means the
        // same level never shows twice in a row. Since currentLevel starts at 0, the first pick is
        // never rerolled.
        int choice = Random.Range(1, 5);

        while(choice == currentLevel)
        {
            choice = Random.Range(1, 5);
        }

        currentLevel = choice;
        changeLevel = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<TileFadeOut>();
        changeLevel.ResetLevel(choice);
        // The area is fetched again after the reset so that later position searches use the
        // GameField of the level now shown.
        area = GameObject.FindGameObjectWithTag("GameField").GetComponent<WizardTeleportArea>();
    }
	//Called when when within the MenuState.cs when an option has been chosen.
	public void Stop(){
		// This kills by instance ID. Clearing bCameraIntro also ends the coroutine loop at its
		// next check.
		Timing.KillCoroutines(gameObject.GetInstanceID()); //Near on instant removal of the CameraPosition
		bCameraIntro = false; //Used for the While loop to stop it's action.
		if(fadingOut){
			fadingOut = false; //Resets this to prevent the camera fade not working when returning to main menu during intro
			// Id 87 is the fade-to-opaque tween. Killing it leaves the cover opacity wherever the
			// fade had reached.
			DOTween.Kill(87); //cancel the fade in if the mmstate menu is reset.
		}
			
	}
}
