/*
 * Holds only an inspector reference to a QuestCompletionListener and has no logic of its own.
 */
using UnityEngine;

public class GooglePlayQuestManager : MonoBehaviour {
	public QuestCompletionListener qcl;

}
