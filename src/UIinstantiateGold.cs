/*
 * Shows a label built from the damageInd prefab at this object's screen position after a pickup.
 * Start creates the label once under the UI Root manager and hides it. OnPickup sets hit, and the
 * next Update places the label and plays its tweens.
 */
using UnityEngine;

public class UIinstantiateGold : MonoBehaviour
{
    public GameObject damageInd;

    private dfGUIManager manager;

    public GameObject healthBar;

    private Camera mainCamera;

    private Vector3 position;

    private dfLabel damageLabel;

    public Vector3 offset;

    public bool hit;

    private dfTweenGroup labelTweens;

    // Use this for initialization
    void Start()
    {
        mainCamera = Camera.main;

        manager = GameObject.Find("UI Root").GetComponent<dfGUIManager>();

        damageLabel = (dfLabel)manager.AddPrefab(damageInd);

        damageLabel.IsVisible = false;

        labelTweens = damageLabel.GetComponent<dfTweenGroup>();

    }

    void Update()
    {
        if (hit)
        {
            damageLabel.IsVisible = true;
                        
            // The world point plus offset is converted to screen pixels and then into the GUI
            // manager's coordinates.
            position = manager.ScreenToGui(mainCamera.WorldToScreenPoint(transform.position + offset));

            damageLabel.RelativePosition = position;

            labelTweens.Play();

            // Clearing hit straight away plays the tweens once per pickup instead of every frame.
            hit = false;
        }
    }

    void OnPickup()
    {
        hit = true;
    }

    public void OnTweenComplete()
    {
        hit = false;
    }

}
