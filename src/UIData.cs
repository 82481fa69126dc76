/*
 * Panel for morale, kill, death, battle and faction readouts. Enabling it clears the faction
 * fields and faction buttons and hides both morale buff texts. Enabling or disabling it also hides
 * the combat UI's panels.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIData : MonoBehaviour
{
	Character _Character;
	public Text textMorale;
	public Text textFoodMoraleBuff;
	public Text textSaleryMoraleBuff;
	public Text playerKills;
	public Text partyKills;
	public Text playerDeathes;
	public Text partyDeathes;
	public Text battlesWon;
	public Text battlesLose;
	public Text moneyMade;
	public Transform factionButtonPrefab;
	public Transform factionButtonGroup;
	public Text factionName;
	public Text factionRelationship;
	public Text factionPower;
	public RawImage factionProfile;
	public Text factionTerritories;
	public Text factionEnemies;
	public Transform generalIconGroup;
	public Transform generalIconPrefab;
	public Button btnTruce ;

	public void Open()
	{
		if(!gameObject.activeSelf) 
		{
			gameObject.SetActive(true);
		}
	}

	public void Close(){
		if(gameObject.activeSelf) 
		{
			gameObject.SetActive(false);
		}
	}

	public void RefreshReports(){
		textFoodMoraleBuff.gameObject.SetActive(false);
		textSaleryMoraleBuff.gameObject.SetActive(false);
	}


	public void RefreshFactions(){
		// Skips the reset when the global instance is not set.
		if (Global.code)
		{
			factionName.text = "";
			factionRelationship.text = "";
			factionPower.text = "";
			factionEnemies.text = "";


			// Destroy is deferred to the end of the frame, so removing children while iterating
			// the transform does not disturb the enumeration; the old buttons still exist until
			// then.
			foreach (Transform child in factionButtonGroup)
			{
				if (child) Destroy(child.gameObject);
			}


		}
	}


	public void OnEnable () {
		if (Global.code.uiCombat)
			Global.code.uiCombat.HidePanels();
		RefreshFactions();
		RefreshReports();
	}

	public void OnDisable () {
		if (Global.code.uiCombat)
			Global.code.uiCombat.HidePanels();
	}

	public void Quit()
	{
		gameObject.SetActive(false);
	}
}
