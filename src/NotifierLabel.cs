/*
 * Shows on-screen pop-ups for coin gains and for a running combo score. Events with a position
 * only record that world point in target. A score event adds to the combo total, then redraws and
 * re-anchors the score label at target. A coin event spawns a pooled gold notifier. The score
 * label's fade, shake and shrink tweens all carry the id "Score", so the next score can finish
 * them early and the end of the countdown can kill them at once. ComboTimerCoro counts the combo
 * down and, when it runs out, clears the total, the tier and the labels.
 */
using System.Collections;
using System.Collections.Generic;
using MEC;
using DG.Tweening;
using UnityEngine;


public class NotifierLabel : MonoBehaviour {
	
	public Transform notifierGold;
	public Transform notifierScore;
	private dfLabel notifierAmount;
	public dfGUIManager manager;
	private Camera mainCamera;
	private Vector3 position;
	private dfLabel notificationLabel;
	public Vector3 offset;
	/// <summary>
	/// Starting length of the combo countdown, copied in Start; it is used to refill comboTimer and
	/// as the length of every fade.
	/// </summary>
	public float comboTimerSave;
	private int scoreValue;
	/// <summary>
	/// Combo tier, 0 to 4, which picks the label and its scale; a total at or below the lowest
	/// threshold leaves it as it was.
	/// </summary>
	private int labelState;
	public dfLabel labelSmall;
	public dfLabel labelMetal;
	public dfLabel labelRed;
	public dfTweenFloat smallIn;
	public dfTweenFloat smallOut;
	public dfTweenFloat metalOut;
	public dfTweenFloat redOut;
	private dfTweenGroup labelTweens;
	private Dictionary<int, string> textStrings;
	private string retrievedText;
	/// <summary>
	/// Seconds left in the current combo; ComboTimerCoro lowers it by Time.deltaTime each frame.
	/// </summary>
	public float comboTimer = 3f;
	private Transform notifierClone;
	public GameObject notifierGO;
	private bool timerRunning;
	public float shakeAmount;
	private dfTweenFloat opacOut;
	public dfLabel rootLabel;
	public int adjustAmount = 150;
	private GameplayManager gm;
	private bool positionChanged;
	private Vector3 labelPos;
	private Vector3 labelPos2;
	private bool checkingForPos;
	/// <summary>
	/// World point of the latest monster, boss, object, trap or trophy event; the score label is
	/// placed over it.
	/// </summary>
	private Vector3 target;
	public dfLabel x2small;
	public dfLabel x2medium;
	public dfLabel x2large;
	public QuestCompletionListener qcl;
	public float yOffset;
	string pointsString;
	Transform twoXtransform;

	void OnEnable(){
		GameEvents.monsterScore += HandleMonsterScore;
		GameEvents.bossKillEvent += HandleBossKill;
		GameEvents.objBroken += HandleObjBroken;
		GameEvents.scoreChanged += HandleScoreChange;
		GameEvents.currencyChanged += HandleCoinChange;
		GameEvents.trapKilledEvent += HandleTrapKill;
		GameEvents.trophyGainedEvent += HandleTrophyGain;
		GameEvents.changedLanguage += GetStrings;
		
	}
	void OnDisable(){
		GameEvents.monsterScore -= HandleMonsterScore;
		GameEvents.bossKillEvent -= HandleBossKill;
		GameEvents.objBroken -= HandleObjBroken;
		GameEvents.scoreChanged -= HandleScoreChange;
		GameEvents.currencyChanged -= HandleCoinChange;
		GameEvents.trapKilledEvent -= HandleTrapKill;
		GameEvents.trophyGainedEvent -= HandleTrophyGain;
		GameEvents.changedLanguage -= GetStrings;
	}
	

	void Start ()
	{
		target = Vector3.zero;
		gm = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameplayManager>();
		timerRunning = false;
		labelSmall.IsVisible = false;
		labelMetal.IsVisible = false;
		labelRed.IsVisible = false;
		// Saved before any countdown runs, so later refills return to the value set on the
		// component.
		comboTimerSave = comboTimer;
		mainCamera = Camera.main;
		GetStrings();
		manager = GameObject.FindGameObjectWithTag("UIManager").GetComponent<dfGUIManager>();
		labelSmall.IsVisible = false;
		labelRed.IsVisible = false;
		labelMetal.IsVisible = false;
		labelState = 0;
		opacOut = notifierGO.GetComponent<dfTweenFloat>();
		labelPos = rootLabel.Position;
		// Same as the root label's position except that y is reduced by adjustAmount.
		labelPos2 = new Vector3(rootLabel.Position.x, rootLabel.Position.y - adjustAmount, rootLabel.Position.z);
	}

	/// <summary>
	/// Runs again on each language change. If key 1200 is missing, pointsString becomes null and
	/// the score text gets no suffix.
	/// </summary>
	void GetStrings(){
		textStrings = GameObject.FindGameObjectWithTag("Dict").GetComponent<DialogContainer>().dialog;
		textStrings.TryGetValue (1200, out retrievedText);
		pointsString = retrievedText;
	}

	/// <summary>
	/// The first score starts the countdown and later scores refill it. A combo therefore ends only
	/// after comboTimerSave seconds with no score.
	/// </summary>
	public void HandleScoreChange(int score) {
		if(!timerRunning){
			StartCoroutine(ComboTimerCoro());
		}
		else{
			comboTimer = comboTimerSave;
		}
		ScoreNotifier(score);

	}
	
	public void HandleCoinChange(int num) {
		
		GoldNotifier(num);
		
	}
	
	void HandleMonsterScore(int num, Vector3 pos){
		target = pos;
			
	}

	void HandleTrophyGain(Vector3 pos){
		target = pos;

	}

	void HandleBossKill(int num, Vector3 pos, Transform mon){
		target = pos;
		
	}
	
	void HandleObjBroken(int num, Vector3 pos){
		target = pos;
		
	}
	
	void HandleTrapKill(int num, Vector3 pos){
		target = pos;
		
	}
	
	/// <summary>
	/// The clone comes from the pool, so every child label is hidden first; a reused clone then
	/// starts with nothing showing.
	/// </summary>
	void GoldNotifier(int num){
		notifierClone = PoolBoss.SpawnInPool(notifierGold, manager.transform
			.position,Quaternion.identity);
		notifierClone.parent = manager.transform;
		notificationLabel = notifierClone.GetComponent<dfLabel>();
		var children = notifierClone.GetComponentsInChildren<dfLabel>();
		foreach (dfLabel obj in children) {
			obj.IsVisible = false;
		}

		//Text to be displayed on the gold notification is dependant now on the amount of coins earned
		switch (num) {
		case 10:
		case 20:
			dfLabel smallLabel = notifierClone.Find("SmallLabel").GetComponent<dfLabel>() as dfLabel;
			smallLabel.Text = "+" + num.ToString();
			// While the coin doubler is engaged, the first child of the amount label is shown and
			// its scale is tweened over 0.35 seconds.
			if(CoinDoublerScript.engaged){
				twoXtransform = smallLabel.transform.GetChild(0);
				twoXtransform.DOScale(twoXtransform.localScale * 1.1f, 0.35f).From(true);
				twoXtransform.GetComponent<dfLabel>().IsVisible = true;
			}
			smallLabel.CheckFonts();
			smallLabel.IsVisible = true;
			break;
		case 30:
		case 50:
			dfLabel medLabel = notifierClone.Find("MedLabel").GetComponent<dfLabel>() as dfLabel;
			medLabel.Text = "+" + num.ToString();
			if(CoinDoublerScript.engaged){
				twoXtransform = medLabel.transform.GetChild(0);
				twoXtransform.DOScale(twoXtransform.localScale * 1.1f, 0.35f).From(true);
				twoXtransform.GetComponent<dfLabel>().IsVisible = true;
			}
			medLabel.CheckFonts();
			medLabel.IsVisible = true;
			break;
		case 100:
			dfLabel largeLabel = notifierClone.Find("LargeLabel").GetComponent<dfLabel>() as dfLabel;
			largeLabel.Text = "+" + num.ToString();
			if(CoinDoublerScript.engaged){
				twoXtransform = largeLabel.transform.GetChild(0);
				twoXtransform.DOScale(twoXtransform.localScale * 1.1f, 0.35f).From(true);
				twoXtransform.GetComponent<dfLabel>().IsVisible = true;
			}
			largeLabel.CheckFonts();
			largeLabel.IsVisible = true;
			break;
		}
		//position the notifier
		position = manager.ScreenToGui(mainCamera.WorldToScreenPoint(transform.position + offset));
		notificationLabel.RelativePosition = position;
		notificationLabel.CheckFonts();
		// Key 1830 gives the heading text for the gold pop-up.
		textStrings.TryGetValue (1830, out retrievedText);
		notificationLabel.Text = retrievedText;
		notificationLabel.IsVisible = true;
		notificationLabel.gameObject.GetComponent<dfTweenGroup>().Play();
		
	}

	void ScoreNotifier(int score){
		if(!rootLabel.gameObject.activeSelf){
			rootLabel.gameObject.SetActive(true);
		}
		// Finishes any fade, shake or shrink left from the last score, so the resets below are not
		// overwritten by old tweens.
		DOTween.Complete("Score");
		rootLabel.Opacity = 1;
		rootLabel.transform.localScale = Vector3.one;
		labelRed.IsVisible = false;
		labelMetal.IsVisible = false;
		labelSmall.IsVisible = false;
		scoreValue += score;
		// Campaign tiers by total: 301–599 gives 1, 600–999 gives 2, 1000–1499 gives 3, and 1500
		// or more gives 4. For example, a total of 650 picks the metal label. Above 2999 the
		// campaign combo quest is also marked done.
		if(!AppOptions.endless){
			if(scoreValue > 300 && scoreValue <= 599)
			{
				labelState = 1;
			}
			else if(scoreValue > 599 && scoreValue <= 999)
			{
				labelState = 2;
			}
			else if(scoreValue > 999 && scoreValue <= 1499)
			{
				labelState = 3;
			}
			else if(scoreValue > 1499 && scoreValue <= 2999)
			{
				labelState = 4;
			}
			else if(scoreValue > 2999){
				labelState = 4;
				qcl.comboQuestCampaignDone = true;
			}
		}
		else{
			// Endless mode uses much smaller totals. For example, 5 or 6 gives tier 3, and
			// anything above 9 marks the endless combo quest done.
			if(scoreValue > 1 && scoreValue <= 2)
			{
				labelState = 1;
			}
			else if(scoreValue > 2 && scoreValue <= 4)
			{
				labelState = 2;
			}
			else if(scoreValue > 4 && scoreValue <= 6)
			{
				labelState = 3;
			}
			else if(scoreValue > 6 && scoreValue <= 9)
			{
				labelState = 4;
			}
			else if(scoreValue > 9){
				labelState = 4;
				qcl.comboQuestEndlessDone = true;
			}

		}
		// Tiers 0 and 1 use the small label, 2 and 3 the metal label, and 4 the red label; tiers 1
		// and 3 enlarge it to 1.3. Moving to a new label resets the old label's scale and hides
		// it. Each fade lasts comboTimerSave seconds, so the label reaches zero about as the
		// countdown ends.
		switch (labelState) {
		case 0:
			labelSmall.Text = (scoreValue.ToString () + pointsString);
			labelSmall.Opacity = 1;
			labelSmall.CheckFonts ();
			labelSmall.IsVisible = true;
			DOTween.To(()=> labelSmall.Opacity, x=> labelSmall.Opacity = x, 0f , comboTimerSave).SetId("Score");
			break;
		case 1:
			labelSmall.Text = (scoreValue.ToString () + pointsString);
			labelSmall.Opacity = 1;
			labelSmall.transform.localScale = new Vector3(1.3f, 1.3f, 1f);
			labelSmall.CheckFonts ();
			labelSmall.IsVisible = true;
			DOTween.To(()=> labelSmall.Opacity, x=> labelSmall.Opacity = x, 0f , comboTimerSave).SetId("Score");
			break;
		case 2:
			labelSmall.transform.localScale = Vector3.one;
			labelMetal.Text = (scoreValue.ToString () + pointsString);
			labelMetal.Opacity = 1;
			labelMetal.CheckFonts ();
			labelMetal.IsVisible = true;
			labelSmall.IsVisible = false;
			DOTween.To(()=> labelMetal.Opacity, x=> labelMetal.Opacity = x, 0f , comboTimerSave).SetId("Score");
			break;
		case 3:
			labelMetal.Text = (scoreValue.ToString () + pointsString);
			labelMetal.Opacity = 1;
			labelMetal.transform.localScale = new Vector3(1.3f, 1.3f, 1f);
			labelMetal.CheckFonts ();
			labelMetal.IsVisible = true;
			DOTween.To(()=> labelMetal.Opacity, x=> labelMetal.Opacity = x, 0f , comboTimerSave).SetId("Score");
			break;
		case 4:
			labelMetal.transform.localScale = Vector3.one;
			labelRed.Text = (scoreValue.ToString () + pointsString) ;
			labelRed.Opacity = 1;
			labelRed.CheckFonts ();
			labelRed.IsVisible = true;
			labelMetal.IsVisible = false;
			DOTween.To(()=> labelRed.Opacity, x=> labelRed.Opacity = x, 0f , comboTimerSave).SetId("Score");
			break;
		}
		position = manager.ScreenToGui(mainCamera.WorldToScreenPoint(target + offset));
		rootLabel.RelativePosition = position;
		rootLabel.CheckFonts();
		// A short vertical shake; when it ends, ShakeComplete starts the shrink. It is tagged
		// "Score" so the next score completes it.
		notifierGO.transform.DOShakePosition(0.2f, new Vector3 (0, shakeAmount, 0), 5, 60, false, true).SetId("Score")
			.OnComplete(ShakeComplete);
	}

	void OpacOut(float opacity){
		labelSmall.Opacity = opacity;
	}

	/// <summary>
	/// Shrinks the notifier to a quarter of its scale over 90% of the combo time, so it reaches
	/// that size just before the countdown runs out.
	/// </summary>
	void ShakeComplete() {
		DOTween.To(()=> notifierGO.transform.localScale, x=> notifierGO.transform.localScale = x, new Vector3(0.25f, 0.25f, 1) , comboTimerSave * 0.9f).SetId("Score");
	}

	void SizeDown(float scale){
		notifierGO.transform.localScale =  new Vector3(scale, scale, 1);
	}

	/// <summary>
	/// The loop runs until comboTimer drops below zero; a refill from HandleScoreChange extends it.
	/// For example, with comboTimerSave 3 and scores at 0 s and 2 s, the reset comes at about 5 s.
	/// </summary>
	IEnumerator<float> ComboTimerCoro(){
		timerRunning = true;
		while(comboTimer >= 0)
		{
			comboTimer -= Time.deltaTime;
			yield return Timing.WaitForOneFrame;
		}
		yield return Timing.WaitForOneFrame;
		comboTimer = comboTimerSave;
		scoreValue = 0;
		labelSmall.IsVisible = false;
		labelMetal.IsVisible = false;
		labelRed.IsVisible = false;
		labelState = 0;
		// Kill stops the tweens where they are, so opacity and scale are then set back by hand.
		DOTween.Kill("Score");
		rootLabel.Opacity = 1;
		rootLabel.transform.localScale = Vector3.one;
		timerRunning = false;
		// Clearing checkingForPos ends the loop in AvoidLabels.
		checkingForPos = false;

	}
	
	IEnumerator<float> AvoidLabels(){
		while(checkingForPos)
		{
			if(gm.levelLabelUp || gm.swarmLabelUp){
				LabelPosSwitch();
			}
			else if(gm.levelLabelUp == false && gm.swarmLabelUp == false){
				LabelPosSwitch();
			}
			yield return Timing.WaitForOneFrame;
		}
	}

	void LabelPosSwitch(){
	}

}
