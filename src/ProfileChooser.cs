/*
 * Sets up save profiles and builds the text shown for save slots. Start makes sure the profile
 * folder tree and profile info file exist. If that throws, it asks for external-storage write
 * permission and reports the exception through a Facebook app event, or keeps it in static fields
 * when the SDK is not yet initialized. Static coroutines and result callbacks let only one load of
 * a slot's ProfileInfo.json run at a time through a busy flag. For a profile folder, GetLastSave
 * picks the newer of the last autosave and last day save, then GetSaveStats and GetSaveDate build
 * the slot's summary and date text, in that order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UI;
using TelteVel.Interface;
using System.Collections;
using ProceduralNoiseProject;
using UnityEngine.EventSystems;
using SA.Android.App;
using System;
using LitJson;
using UnityStandardAssets.ImageEffects;
using Ionic.Zip;
using UnityEngine.SceneManagement;
using SA.Common.Pattern;

using DG.Tweening;

public class ProfileChooser : MonoBehaviour {
	public static ProfileChooser Instance;
	
	/// <summary>
	/// Slot name prefix; a loaded save whose title contains it ends a profile load.
	/// </summary>
	const string standardProfileName = "SLOT";

	/// <summary>
	/// Set by GetLastSave and read by GetSaveStats to choose the reader and the time source.
	/// </summary>
	enum LastSaveType { AutoSave,Save,None };
    LastSaveType lastSaveType = LastSaveType.None;
    /// <summary>
    /// Appended as two digits to the save folder names, so 18 gives BeatCopSaves18 and
    /// BeatCopInDaySaves18.
    /// </summary>
    const int SAVE_GAME_VERSION = 18;
    /// <summary>
    /// Slot picked by ProfileButton; -1 means none.
    /// </summary>
    private int tempChoosenProfile = -1;
    private static int lastChoosenProfile = -1;

    /// <summary>
    /// Font tag found in the last GetSaveStats result, prefixed to the next GetSaveDate text and
    /// then cleared.
    /// </summary>
    string lastLang = string.Empty;
	void Awake()
    {
		Instance = this;
	}
	
	Button acceptButton;
	public Button cancelButton;
	
	public GameObject slots;
	public Button slot1Button;
	public Button slot2Button;
	public Button slot3Button;
	
	/// <summary>
	/// Busy flags set when a load starts and cleared by the matching result callback.
	/// </summary>
	static bool ProfileChooserLoading = false;
	static bool AutoSaveLoading = false;

	/// <summary>
	/// Hold an exception from folder setup that happened before the Facebook SDK was initialized,
	/// so it can be reported later.
	/// </summary>
	public static string ExceptionMessage = string.Empty;
	public static bool ExceptionOccured = false;
	void Start () {
		SetStandardFolderStruct ();
    }
	
	/// <summary>
	/// Ends a profile load when the returned save's title contains the slot prefix, or when no save
	/// or description came back; any other save leaves the flag set.
	/// </summary>
	static void ProfileChooserLoadGameSaveResult(GameSave gameSave){
		if (gameSave != null && gameSave.SaveDescription != null) {
			if (gameSave.SaveDescription.Title.Contains(standardProfileName))
				ProfileChooserLoading = false;
		}else{
			ProfileChooserLoading = false;
		}
    }
	
	
	
	/// <summary>
	/// Same rule for autosave loads, matching on the in-day save title instead.
	/// </summary>
	static void AutoSaveLoadGameSaveResult(GameSave gameSave){
		if (gameSave != null && gameSave.SaveDescription != null) {
			if (gameSave.SaveDescription.Title.Contains("BeatCopInDaySave"))
				AutoSaveLoading = false;
		}else{
			AutoSaveLoading = false;
		}
    }
	
	/// <summary>
	/// Waits for any running profile load, starts loading SLOT/ProfileInfo.json, sets the busy
	/// flag, then polls every 0.03 seconds until a result callback clears it.
	/// </summary>
	static IEnumerator LoadProfileCoroutine(string SLOT){
		while (ProfileChooserLoading) {
            Debug.Log("WaitForBeforePCLoad" + SLOT);
            yield return new WaitForSeconds(0.03f);
        }
		TelteVel.GamingPlatformManager.GameSaves.LoadGame (SLOT + "/ProfileInfo.json");
		ProfileChooserLoading = true;
		while (ProfileChooserLoading) {
			Debug.Log ("WaitForPCLoad " + SLOT);
			yield return new WaitForSeconds (0.03f);
        }
	    Debug.Log("After... " + SLOT + " Load");
    }
	/// <summary>
	/// Creates each missing folder in turn and writes a profile info file with a fixed default date
	/// if none exists. Any failure skips the remaining steps and goes to the catch.
	/// </summary>
	public static void SetStandardFolderStruct() {
        try
        {
            if (!Directory.Exists(InGameSaveManager.profileFolderPath))
            {
                Directory.CreateDirectory(InGameSaveManager.profileFolderPath);
                Debug.Log("profileFolderPath has been created");
            }
            if (!Directory.Exists(InGameSaveManager.Slot1FolderPath))
            {
                Directory.CreateDirectory(InGameSaveManager.Slot1FolderPath);
                Debug.Log("Slot1FolderPath has been created");
            }
            if (!Directory.Exists(InGameSaveManager.BeatCopSavesPath))
            {
                Directory.CreateDirectory(InGameSaveManager.BeatCopSavesPath);
                Debug.Log("BeatCopSavesPath has been created");
            }
            if (!Directory.Exists(InGameSaveManager.BeatCopInDaySavesPath))
            {
                Directory.CreateDirectory(InGameSaveManager.BeatCopInDaySavesPath);
                Debug.Log("BeatCopInDaySavesPath has been created");
            }
            if (!File.Exists(InGameSaveManager.ProfileInfoFilePath))
            {
                InGameSaveManager.WriteToProfileInfo(false, new DateTime(2010, 1, 1));
            }
        }
        catch (System.Exception ex)
        {
            // Without write permission, the folder setup is retried from the permission callback.
            bool isGranded = PermissionsManager.IsPermissionGranted(AN_Permission.WRITE_EXTERNAL_STORAGE);
            if (!isGranded)
            {
                PermissionsManager.ActionPermissionsRequestCompleted += HandleActionPermissionsRequestCompleted;
                PermissionsManager.Instance.RequestPermissions(AN_Permission.WRITE_EXTERNAL_STORAGE);
            }
            // When the SDK is ready the exception is sent at once; otherwise ExceptionOccured
            // marks it so LogCustomExceptionEvent can send it later.
            if (Facebook.Unity.FB.IsInitialized)
            {
                Debug.LogError("FB.IsInitialized " + ex.Message + "\n" + Application.persistentDataPath);
                ExceptionMessage = ex.Message;
                LogCustomExceptionEvent();
            }
            else
            {
                Debug.LogError("FB.IsNotInitialized " + ex.Message + "\n" + Application.persistentDataPath);
                ExceptionOccured = true;
                ExceptionMessage = ex.Message;
            }
        }
    }
    /// <summary>
    /// Sends the stored message and the persistent data path as a CustomException app event.
    /// </summary>
    public static void LogCustomExceptionEvent()
    {
        var curParams = new Dictionary<string, object>();
        curParams["ExceptionMessage"] = ExceptionMessage;
        curParams["ApplicationPersistentDataPath"] = Application.persistentDataPath;
        Facebook.Unity.FB.LogAppEvent(
          "CustomException", null, curParams
        );
    }
    /// <summary>
    /// For the write permission, GRANTED retries the folder setup and PERMISSIONS_REQUEST_COMPLETED
    /// quits the application; other states are only logged.
    /// </summary>
    static void HandleActionPermissionsRequestCompleted(AN_GrantPermissionsResult res)
    {
        Debug.Log("ProfileChooser.HandleActionPermissionsRequestCompleted");
        foreach (KeyValuePair<AN_Permission, AN_PermissionState> pair in res.RequestedPermissionsState)
        {
            Debug.Log(pair.Key.ToString() + " / " + pair.Value.ToString());
            if (pair.Key == AN_Permission.WRITE_EXTERNAL_STORAGE && pair.Value == AN_PermissionState.GRANTED) SetStandardFolderStruct();
            else if (pair.Key == AN_Permission.WRITE_EXTERNAL_STORAGE && pair.Value == AN_PermissionState.PERMISSIONS_REQUEST_COMPLETED) Application.Quit();
        }
    }
    /// <summary>
    /// Returns the newer of the last autosave and last day save in the profile's versioned folders,
    /// or null when both are missing, in which case lastSaveType keeps its previous value. With
    /// both present, the two-character fields at index 16 of the autosave name and index 11 of the
    /// save name are parsed and compared; on a tie the autosave wins.
    /// </summary>
    FileInfo GetLastSave(DirectoryInfo ProfileFolder)
    {
        FileInfo a = InGameSaveManager.GetLastAutoSave((ProfileFolder.FullName + Path.DirectorySeparatorChar + string.Format("BeatCopInDaySaves{0:D2}", SAVE_GAME_VERSION)));
        FileInfo b = InGameSaveManager.GetLastSavedDay((ProfileFolder.FullName + Path.DirectorySeparatorChar + string.Format("BeatCopSaves{0:D2}", SAVE_GAME_VERSION)));
        if (a == null)
        {
            if (b == null)
            {
                return null;
            }
            lastSaveType = LastSaveType.Save;
            return b;
        }
        else
        {
            if (b == null)
            {
                lastSaveType = LastSaveType.AutoSave;
                return a;
            }
            else
            {
                if (InGameSaveManager.GiveIntFromString(a.Name.Substring(16, 2)) >= InGameSaveManager.GiveIntFromString(b.Name.Substring(11, 2)))
                {
                    lastSaveType = LastSaveType.AutoSave;
                    return a;
                }

                lastSaveType = LastSaveType.Save;
                return b;
            }
        }
    }  
    /// <summary>
    /// Reads the chosen save and builds two lines: localized day and time, then money and the
    /// police, mafia and gang values. Autosaves take the time from name characters 19 to 22; day
    /// saves always show 07:00. If lastSaveType is None, save stays null and the indexer throws, so
    /// the catch returns the text NULL. Also records the text's font tag in lastLang.
    /// </summary>
    string GetSaveStats(FileInfo SaveFile)
    {
        try
        {
            string hour = "99";
            string min = "99";
            Dictionary<string, int> save = null;
            if (lastSaveType == LastSaveType.AutoSave)
            {
                save = InGameSaveManager.ReadDataFromAutoSave(SaveFile);
                hour = SaveFile.Name.Substring(19, 2);
                min = SaveFile.Name.Substring(21, 2);
            }
            else if (lastSaveType == LastSaveType.Save)
            {
                save = InGameSaveManager.ReadDataFromSave(SaveFile);
                hour = "07";
                min = "00";
            }
            string money = string.Format(Strings.GetCodeString("M_REWIND_MONEY"), save["money"]);
            string police = Strings.GetCodeString("M_DEBRIEF_POLICE_SHORT");
            string mafia = Strings.GetCodeString("M_DEBRIEF_MAFIA_SHORT");
            string gang = Strings.GetCodeString("M_DEBRIEF_GANG_SHORT");

            string saveText = AutoLocalize.RemoveConstantSizesFromString(DaysHandler.DayInLanguage(save["day"]) + " " + hour + ":" + min + "\n" + money + " " + police + save["police"] + " " + mafia + save["mafia"] + " " + gang + save["gang"]);
            lastLang = GetLang(saveText);
            return saveText;
        }
        catch (Exception e)
        {
            Debug.LogError("Catched:" + e.Message);
            return "NULL";
        }

    }

    /// <summary>
    /// Returns the first font tag found, checked in the order russian, ja, ko, cn, or an empty
    /// string.
    /// </summary>
    public static string GetLang(string text)
    {
        
        if (text.Contains("<font=russian>"))
        {
            return "<font=russian>";
        }
        else if (text.Contains("<font=ja>"))
        {
            return "<font=ja>";
        }
        else if (text.Contains("<font=ko>"))
        {
            return "<font=ko>";
        }
        else if (text.Contains("<font=cn>"))
        {
            return "<font=cn>";
        }

        return string.Empty;
    }
    /// <summary>
    /// Must run after GetSaveStats to carry its font tag. The time comes from the file's last
    /// access time, and hh is the 12-hour clock, so 15:30 shows as 03:30.
    /// </summary>
    string GetSaveDate(FileInfo SaveFile){
		try{
            string saveText = lastLang + string.Format("{0:dd/MM/yy hh:mm}", SaveFile.LastAccessTime);
            lastLang = string.Empty;
            return saveText;

        }catch(Exception e){
			Debug.LogError ("Catched:" + e.Message);
			return null;
		}
	}
	/// <summary>
	/// Only stores the chosen slot in tempChoosenProfile.
	/// </summary>
	void ProfileButton(int Profile){
        Debug.Log("profile set to " + Profile);
		tempChoosenProfile = Profile;
	}

	/// <summary>
	/// Hands cancellation to MainMenu.
	/// </summary>
	void CancelButton(){
		MainMenu.Instance.cancelChangeProfile ();
    }
	void AcceptButton(){
	}
}
