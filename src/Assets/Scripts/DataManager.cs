/*
 * Keeps a single SaveData in the static LoadData. It is read from PlayerPrefs as JSON on the first
 * Awake, or created fresh when nothing is stored or InitializeGameData is set. Any later instance
 * destroys itself, so this setup runs once per process. Awake also selects the CH language and
 * runs UpdateVersion when the stored version is older than the default.
 */
using UnityEngine;

public class DataManager : MonoBehaviour {
	public bool InitializeGameData;
	public bool Chinese;

	public static SaveData LoadData;

	public static bool created = false;

	void Awake () {
		if (created) {
			Destroy (gameObject);
			return;
		}
		
		created = true;
		DontDestroyOnLoad (this);

		if (!PlayerPrefs.HasKey ("SaveData") || InitializeGameData) {
			LoadData = new SaveData();
		} else {
			LoadData = GetObject<SaveData>("SaveData");
		}

		if (Chinese || Application.systemLanguage == SystemLanguage.Chinese ||
		    Application.systemLanguage == SystemLanguage.ChineseSimplified ||
		    Application.systemLanguage == SystemLanguage.ChineseTraditional) {
			CurrentState.Language = "CH";
		}

		// A new SaveData supplies the current version, 7, from its initializer. A stored 6
		// triggers one update, and the update then saves 7.
		if (LoadData.SaveDataVersion < new SaveData().SaveDataVersion) {
			UpdateVersion();
		}
	}
	
	void UpdateVersion () {
		new SqliteDatabase (ConstUtil.Game.ORIGIN_DB_NAME, true);
		
		LoadData.SaveDataVersion = new SaveData().SaveDataVersion;
		SaveCurrentData();
	}

	public static void SaveCurrentData () {
		SetObject<SaveData>("SaveData", LoadData);
	}

	private static void SetObject<T>(string key, T obj) {
		string jsonString = JsonUtility.ToJson(obj);
		PlayerPrefs.SetString(key, jsonString);
	}
	
	private static T GetObject<T>(string key) {
		string jsonString = PlayerPrefs.GetString(key);
		return JsonUtility.FromJson<T>(jsonString);
	}
}

public class SaveData {
	public int LastGameChapter = 1;
	public int LastGameSection = 0;
    public string LastMapTitle = string.Empty;
	public int LastMapId = 109;
	public int LastGridPositionX = 5;
	public int LastGridPositionY = 5;
	public int LastRotate = 0;
	public int LastShape = 0;
	public int LastMusic = -1;
	public bool IsInterlude = false;
	public int LastElevatorState = 0;
	public float PlayerWalkSpeed = 0.1f;
	public int SaveDataVersion = 7;
}
