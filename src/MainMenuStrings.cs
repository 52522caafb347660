using UnityEngine;
using System.Collections.Generic;

public class MainMenuStrings : MonoBehaviour {
	//These dialog lines are for the Main Menu Options
	private Dictionary<int, string> textStrings;
	private string retrievedText;
	//The different label strings
	public dfLabel selectLabel;
	public dfLabel knightLabel;
	public dfLabel chooseLabel;
	public dfLabel chooseLabel2;
	public dfLabel controlsLabel;
	public dfLabel skillsLabel;
	// Use this for initialization
	void Start () {
	//To find the dictionary of dialog lines we have to find a
		//GameObject that is tagged Dict (the prefab Dictionary has the "Dict" tag)
		//This also opens the DialogContainer in the Inspector where
		//we can see a list of Dialog Lines.
		//Then the GameObject needs a GetComponent function "DialogContainer.cs"
		GetStrings();
	}
	//Add the GetStrings function to the GameEvents event function of the LanguageChanged Function
	void OnEnable()
	{
		// The handler is added in OnEnable and removed in OnDisable, so a disabled menu gets no
		// language updates and holds no stale handler.
		GameEvents.changedLanguage += GetStrings; //when the language is chanced in the GameMastersSettings this function is called.
	}
	//This need to unsubscribe from the event function to get rid of any potential errors.
	void OnDisable()
	{
		GameEvents.changedLanguage -= GetStrings;
	}
	//These functions pulling the text needed from the dialogcontainer. To add text just find the number in the inpector and make the variable
	//linked to the text field
	void GetStrings()
	{
		// The scene needs a GameObject tagged "Dict" with a DialogContainer. This runs on Start
		// and on every language change, so the labels follow the current language.
		textStrings = GameObject.FindGameObjectWithTag("Dict").GetComponent<DialogContainer>().dialog;
		// TryGetValue sets retrievedText to null when a key is missing, so that label gets null
		// text rather than keeping its old text.
		textStrings.TryGetValue(1860, out retrievedText); //"Select Body":
		selectLabel.Text = retrievedText; //Setting the Label to the retrieved text from the list
		textStrings.TryGetValue(3350, out retrievedText); //Knight
		knightLabel.Text = retrievedText;
		// Key 1860 is read again, so both choose labels show the same text as selectLabel.
		textStrings.TryGetValue(1860, out retrievedText); //Select Body
		chooseLabel.Text = retrievedText;
		chooseLabel2.Text = retrievedText;
		textStrings.TryGetValue(1870, out retrievedText); //Controls
		controlsLabel.Text = retrievedText;
		textStrings.TryGetValue(1880, out retrievedText); //Skills
		skillsLabel.Text = retrievedText;

	}
}
