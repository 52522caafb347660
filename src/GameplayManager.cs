using System.Collections.Generic;
using UnityEngine;
using MEC;
using DG.Tweening;

/// <summary>
/// The play scene's game state, on the Scripts2 object: whether a game is on, the player's
/// controls, the start of a game (camera, HUD, clock, area and the spawner for the mode), and the
/// objects, effects and flags the play scripts share.
/// </summary>
public class GameplayManager : MonoBehaviour
{
	public static bool inGame;

	public GameEvents events;
	public HUDIntro hudIntro;
	public StoreScript storeScript;
	public Tutorial tutScript;
	public AbilityMenu abilityMenu;
	public GameStats stats;
	public TileFadeOut tileFade;

	public Transform invulnHitEffect;
	public Transform projHitEffect;
	public Transform fireworksFX;
	public int fireworksCount = 8;
	public float fireworksInterval = 0.25f;

	public GameObject shadow;
	public GameObject stick;
	public GameObject traps1;
	public Transform storeDest;
	public Transform storeSpawnPos;
	public Transform storeTargetPos;
	public Transform[] tutorialObjs = new Transform[4];
	public float OldManTextScale = 1f;
	public dfLabel highestLevelLabel;
	public float labelTime = 3f;
	public float startDelay = 1f;

	public bool levelLabelUp;
	public bool swarmLabelUp;
	public bool playerDead;
	/// <summary>
	/// Set, a game start puts the camera back to its first view; the menus clear it when they hand
	/// over to the game themselves.
	/// </summary>
	public bool reset = true;
	public bool startingGame;
	/// <summary>
	/// Set while the tilt calibration panel is up; the menus clear it.
	/// </summary>
	public bool waitingForCalibration;

	private PlayerControl pc;
	private Vector3 cameraStart;

	void Start()
	{
		pc = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerControl>();
		cameraStart = Camera.main.transform.position;
	}

	void OnEnable()
	{
		GameEvents.playerDead += HandlePlayerDead;
		GameEvents.gameReset += HandleGameReset;
	}

	void OnDisable()
	{
		GameEvents.playerDead -= HandlePlayerDead;
		GameEvents.gameReset -= HandleGameReset;
	}

	void HandlePlayerDead()
	{
		playerDead = true;
	}

	void HandleGameReset()
	{
		Timing.KillCoroutines(GetInstanceID());
		inGame = false;
		playerDead = false;
		startingGame = false;
		reset = true;
	}

	/// <summary>
	/// Hides the on-screen stick as well.
	/// </summary>
	public void DisableControls()
	{
		pc.DisableControls(false);
	}

	public void EnableControls()
	{
		pc.EnableControls();
	}

	public void StartGame()
	{
		startingGame = true;
		if (reset)
		{
			Camera.main.transform.position = cameraStart;
		}
		// A game starts in the tutorial until its exit (or a level past the forest) skips it; the
		// ability menu's presentation opens every game.
		bool tutorial = !AppOptions.TutorialSkip;
		if (tutorial)
		{
			Timing.RunCoroutine(tutScript.StartTutorial(storeSpawnPos), GetInstanceID());
		}
		Timing.RunCoroutine(abilityMenu.GameplayWithUnlocks(tutorial), GetInstanceID());
		Timing.RunCoroutine(StartingGame(), GetInstanceID());
	}

	/// <summary>
	/// The HUD comes in, and after startDelay the game is on: controls, clock, the first area, and
	/// the endless or the campaign spawner.
	/// </summary>
	IEnumerator<float> StartingGame()
	{
		hudIntro.EnableHUD(true);
		yield return Timing.WaitForSeconds(startDelay);
		inGame = true;
		startingGame = false;
		playerDead = false;
		EnableControls();
		stats.LoadTimerAndStart(0f);
		GameObject spawnerObj = GameObject.FindGameObjectWithTag("Spawner");
		EnemySpawner spawner = spawnerObj.GetComponent<EnemySpawner>();
		tileFade.ResetLevel(AppOptions.endless ? 1 : spawner.worldToStartWith);
		if (AppOptions.endless)
		{
			spawnerObj.GetComponent<EndlessSpawner>().StartEndless();
		}
		else
		{
			spawner.StartSpawning();
		}
		events.GameStart(EnemySpawner.currentLevelNumber);
	}

	/// <summary>
	/// The player's shadow fades in where the character will land.
	/// </summary>
	public void ShadowIn()
	{
		shadow.SetActive(true);
		SpriteRenderer sr = shadow.GetComponent<SpriteRenderer>();
		sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, 0f);
		sr.DOFade(1f, 0.5f);
	}

	/// <summary>
	/// Shows the highest level reached for labelTime seconds.
	/// </summary>
	public IEnumerator<float> HighestLevel(string level)
	{
		highestLevelLabel.Text = level;
		highestLevelLabel.IsVisible = true;
		yield return Timing.WaitForSeconds(labelTime);
		highestLevelLabel.IsVisible = false;
	}

	/// <summary>
	/// The end of the game: fireworksCount bursts at random points of the field, one every
	/// fireworksInterval seconds.
	/// </summary>
	public IEnumerator<float> EndGameFireworks()
	{
		Rect area = GameObject.FindGameObjectWithTag("GameField").GetComponent<WizardTeleportArea>().teleportArea;
		for (int i = 0; i < fireworksCount; i++)
		{
			Vector3 pos = new Vector3(Random.Range(area.xMin, area.xMax), Random.Range(area.yMin, area.yMax), -1f);
			PoolBoss.SpawnInPool(fireworksFX, pos, Quaternion.identity);
			yield return Timing.WaitForSeconds(fireworksInterval);
		}
	}
}
