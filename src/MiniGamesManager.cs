/*
 * Keeps a single scene-wide manager that creates the trunk mini game from a prefab as its own
 * child, places and scales it, marks it as not standalone and starts it. HideMiniGame destroys
 * that instance and clears the reference, so one can be shown again later.
 */
using UnityEngine;

public class MiniGamesManager : MonoBehaviour
{
	public enum MiniGameName
	{
		MGTrunk,
	}
	
	public GameObject MGTrunkPrefab;
	
	
	private static MiniGamesManager _instance;
	
	
	public MiniGame currentMiniGame { get; private set; }
	
	
	public static MiniGamesManager Instance
	{
		get { return _instance; }
		private set
		{
			// A second manager only logs an error and then still replaces the stored instance.
			if (_instance != null) Debug.LogError("[MiniGamesManager] Singleton already set");
			_instance = value;
		}
	}
	
	
	private void Awake()
	{
		Instance = this;
	}
	
	
	public void ShowMiniGame(MiniGameName mg)
	{
		if (mg == MiniGameName.MGTrunk)
		{
			InitMGTrunk();
		}
	}
	
	private void InitMGTrunk()
	{
		GameObject newMG = Instantiate(MGTrunkPrefab) as GameObject;
		newMG.transform.SetParent(transform);
		RectTransform mgRect = newMG.GetComponent<RectTransform>();
		mgRect.anchoredPosition = new Vector2(0, 25);
		mgRect.localScale = Vector3.one * 1.14f;
		
		currentMiniGame = newMG.GetComponent<MiniGame>();
		currentMiniGame.isStandalone = false;
		// Random.Range with integers excludes the upper bound, so the first argument is 0 to 5.
		currentMiniGame.Init(UnityEngine.Random.Range(0, 6), 0);
	}
	
	
	public void HideMiniGame()
	{
		// Calling it with nothing shown does nothing.
		if (currentMiniGame == null) return;
		
		Destroy(currentMiniGame.gameObject);
		currentMiniGame = null;
	}
}
