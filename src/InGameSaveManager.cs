/*
 * Saves the running game as zipped JSON under persistentDataPath/Profiles/SLOT1 and mirrors those
 * files to a cloud save service reached through TelteVel.GamingPlatformManager.GameSaves. A cloud
 * sync begins in CheckCloudSaves, which starts three coroutines that hand over through static
 * flags: first PlatformConnected, then the description list in _gSaves, then notEndYet once
 * uploads, prunes or downloads are issued. SynchronizeSaves compares the SLOT1 ProfileInfo
 * last-save times on each side to choose the direction, and a timeout dialog lets the player give
 * up, which marks the cloud disconnected. On the game side SaveGameOnDemand copies live state into
 * static fields, builds a StructToSave from them, writes it, pushes it to the cloud and prunes
 * older autosaves, while LoadGameOnDemand and the Load* methods read a file back into DataToSave
 * and the game. Cloud titles are local relative paths with each separator replaced by __, and
 * LoadGameSaveResult reverses that when writing downloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Security;
using UnityEngine;
using BehaviorDesigner;
using Newtonsoft.Json;
using Facebook.MiniJSON;

using UnityEngine.SceneManagement;
using Ionic.Zip;
using UnityEngine.UI;
using BehaviorDesigner.Runtime;
using TelteVel;
using TelteVel.Interface;


/// <summary>
/// All state lives in static fields, so every caller shares one save session and one cloud sync;
/// coroutines are started on Game.Instance or Menus.Instance because a static class has no
/// MonoBehaviour to run them.
/// </summary>
public static class InGameSaveManager
{
    /// <summary>
    /// Public flag set true by CheckCloudSaves, WaitForSync and SynchronizeSaves, and cleared in
    /// several places, among them the end of SynchronizeSaves, BreakSync, a failed CloudInitAction,
    /// the early disconnected returns, and every frame a waiting coroutine spends polling.
    /// </summary>
    public static bool Synchronizing = false;
    static bool _platformConnected = false;
    /// <summary>
    /// Starts as Connected; within this class only BreakSync sets it to Disconnected, after which
    /// most cloud methods return at their first check and CloudSaveClearCoroutine waits for it to
    /// change.
    /// </summary>
    static TelteVel.ConnectionState cloudConnectionState = TelteVel.ConnectionState.Connected;

    /// <summary>
    /// Set by InitSynchronization once the platform manager reports Initialized;
    /// RequestAfterConnection, AfterRequestDone and the cloud add and delete methods read it. The
    /// setter logs every assignment, even of an unchanged value.
    /// </summary>
    static bool PlatformConnected
    {
        get
        {
            return _platformConnected;
        }
        set
        {
            _platformConnected = value;
            Debug.Log("Platform Connected:" + value);
        }
    }
    /// <summary>
    /// Unlike PlatformConnected, this setter logs only when the value actually changes.
    /// </summary>
    static TelteVel.ConnectionState CloudConnectionState
    {
        get
        {
            return cloudConnectionState;
        }
        set
        {
            TelteVel.ConnectionState old = cloudConnectionState;
            cloudConnectionState = value;
            if (old != value)
            {
                Debug.Log("Connection State changed from " + old + " to " + value);
            }
        }
    }
    /// <summary>
    /// Cloud save descriptions from the last stored reply, with flattened titles such as
    /// SLOT1__ProfileInfo.json. Null until a reply is stored; SynchronizeSaves polls until it is
    /// non-null, and the compare, upload, pull and resync paths are reached only after that.
    /// </summary>
    static List<TelteVel.Interface.GameSaveDescription> _gSaves = null;
    /// <summary>
    /// One-at-a-time gate for cloud downloads: LoadGameSaveCoroutines sets it before each LoadGame
    /// request and LoadGameSaveResult clears it when the reply arrives, so the next request waits
    /// for the previous one.
    /// </summary>
    public static bool loadingSave = false;
    /// <summary>
    /// Set when SynchronizeSaves begins its work; used only to log the sync duration.
    /// </summary>
    private static DateTime syncStartTime;

    /// <summary>
    /// Waits, one frame per check, until the platform manager is initialized and then sets
    /// PlatformConnected, which RequestAfterConnection is polling. Ends at once without waiting if
    /// the cloud was already marked disconnected.
    /// </summary>
    private static IEnumerator InitSynchronization()
    {
        Debug.LogError("InitSynchronization");
        if (CloudConnectionState == TelteVel.ConnectionState.Disconnected)
        {
            Synchronizing = false;
            yield break;
        }
        // Synchronizing is forced false on each waiting frame; SynchronizeSaves sets it true again
        // once descriptions arrive.
        while (!TelteVel.GamingPlatformManager.Initialized)
        {
            Synchronizing = false;
            yield return null;
        }
        PlatformConnected = true;
        Debug.Log("[InGameSaveManager]InitSynchronization() GamingPlatformManager initialized");
    }
    /// <summary>
    /// Second stage of CheckCloudSaves: once the platform and its GameSaves service are ready, arms
    /// the timeout, subscribes DescriptionsLoaded and asks for the list of cloud saves. The list
    /// arrives later through the event, not through this coroutine.
    /// </summary>
    private static IEnumerator RequestAfterConnection()
    {
        Debug.LogError("RequestAfterConnection");
        if (CloudConnectionState == TelteVel.ConnectionState.Disconnected)
        {
            Synchronizing = false;
            yield break;
        }
        // PlatformConnected is set by InitSynchronization, which runs alongside this coroutine;
        // together the two waits mean both the manager and GameSaves must be ready before the
        // request.
        while (!PlatformConnected)
        {
            Synchronizing = false;
            yield return null;
        }
        while (!TelteVel.GamingPlatformManager.GameSaves.Initialized)
        {
            Synchronizing = false;
            yield return null;
        }
        // Raised before the timeout coroutine and the request start, so
        // BreakRequestIfLastForTooLong and DescriptionsLoaded both see this request as
        // outstanding.
        WaitForDescriptionsLoaded = true;
        pauseRequest = false;
        // Only used to log how many seconds the reply took.
        RequestDateTime = DateTime.Now;
        Game.Instance.StartCoroutine(BreakRequestIfLastForTooLong());
        // The handler is subscribed before the request is sent, so a reply raised during
        // RequestForGameSavesDescriptions itself still reaches DescriptionsLoaded.
        TelteVel.GamingPlatformManager.GameSaves.GameSavesDescriptionsLoaded += DescriptionsLoaded;
        TelteVel.GamingPlatformManager.GameSaves.RequestForGameSavesDescriptions();
        Debug.Log("[InGameSaveManager]RequestAfterConnection() Await for GameSavesDescriptions from ");
    }
    /// <summary>
    /// Seconds BreakRequestIfLastForTooLong waits before offering the player a choice.
    /// </summary>
    static float AwaitForBreakTimeInSeconds = 20;
    /// <summary>
    /// True from the description request until AfterRequestDone or BreakSync; DescriptionsLoaded
    /// only logs and drops replies that arrive while it is false.
    /// </summary>
    private static bool WaitForDescriptionsLoaded = false;
    private static DateTime RequestDateTime;
    /// <summary>
    /// True while the wait-or-break dialog is on screen; a reply that arrives meanwhile is held in
    /// ContinueAfterPauseRequest until a button clears it.
    /// </summary>
    static bool pauseRequest = false;
    static string CopyFilePath = string.Empty;

    /// <summary>
    /// Timeout watchdog for one description request. After AwaitForBreakTimeInSeconds, if no reply
    /// was handled yet, it shows the confirmation window: Accept runs BreakSync and gives up on the
    /// cloud, Cancel runs WaitForSync and keeps waiting. If the reply already came,
    /// AfterRequestDone has cleared the flag and nothing is shown.
    /// </summary>
    private static IEnumerator BreakRequestIfLastForTooLong()
    {
        Debug.LogError("BreakRequestIfLastForTooLong");
        yield return new WaitForSeconds(AwaitForBreakTimeInSeconds);
        Debug.LogError("After WaitForSeconds BreakRequestIfLastForTooLong");
        if (WaitForDescriptionsLoaded)
        {
            if (Menus.Instance != null && Menus.Instance.menuContainer != null)
            {
                // The menu container is switched on before the window is shown; WaitForSync and
                // BreakSync switch it off again.
                Menus.Instance.menuContainer.gameObject.SetActive(true);
            }
            Debug.LogError("After WaitForDescriptionsLoaded BreakRequestIfLastForTooLong");
            // Raised before Show so that a reply landing while the dialog is open is deferred
            // rather than applied behind it.
            pauseRequest = true;
            Menus.Instance.confirmationWindow.Show("M_MAINMENU_WAIT_FOR_SYNC", true, string.Empty, true);
            Menus.Instance.confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Accept, BreakSync);
            Menus.Instance.confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Cancel, WaitForSync);
        }
    }
    /// <summary>
    /// Cancel handler of the dialog. Clearing pauseRequest lets a held reply through
    /// ContinueAfterPauseRequest, and WaitForDescriptionsLoaded stays true so a reply that has not
    /// come yet is still accepted. No new timeout is started, so the dialog does not appear again
    /// for this request.
    /// </summary>
    public static void WaitForSync()//continue
    {
        if (Menus.Instance != null && Menus.Instance.menuContainer != null)
        {
            Menus.Instance.menuContainer.gameObject.SetActive(false);
        }
        Debug.LogError("WaitForSync");
        pauseRequest = false;
        Synchronizing = true;
        WaitForDescriptionsLoaded = true;
        Menus.Instance.confirmationWindow.Hide();
    }
    /// <summary>
    /// Accept handler of the dialog. Clearing WaitForDescriptionsLoaded makes a later reply only be
    /// logged, and setting Disconnected makes every method that checks CloudConnectionState return
    /// early from now on. A reply already held in ContinueAfterPauseRequest is released and reaches
    /// AfterRequestDone, which stops at its disconnected check.
    /// </summary>
    public static void BreakSync()//close
    {
        if (Menus.Instance != null && Menus.Instance.menuContainer != null)
        {
            Menus.Instance.menuContainer.gameObject.SetActive(false);
        }
        Debug.LogError("BreakSync");
        pauseRequest = false;
        Synchronizing = false;
        WaitForDescriptionsLoaded = false;
        CloudConnectionState = TelteVel.ConnectionState.Disconnected;
        Menus.Instance.confirmationWindow.Hide();
    }
    /// <summary>
    /// Event handler for the description reply, with three outcomes: no request outstanding, so the
    /// reply is logged with its delay and dropped; dialog open, so it is deferred; otherwise it is
    /// applied at once through AfterRequestDone.
    /// </summary>
    private static void DescriptionsLoaded(List<TelteVel.Interface.GameSaveDescription> allSaves)
    {
        Debug.LogError("DescriptionsLoaded");
        if (WaitForDescriptionsLoaded)
        {
            Debug.LogError("After WaitForDescriptionsLoaded DescriptionsLoaded");
            if (pauseRequest)
            {
                Debug.LogError("After pauseRequest DescriptionsLoaded");
                Game.Instance.StartCoroutine(ContinueAfterPauseRequest(allSaves));
            }
            else
            {
                Debug.LogError("After !pauseRequest DescriptionsLoaded");
                AfterRequestDone(allSaves);
            }
        }
        else
        {
            Debug.LogError("DescriptionsLoaded after: " + (DateTime.Now - RequestDateTime).TotalSeconds.ToString("0.00") + ", but was no longer needed");
        }
    }
    /// <summary>
    /// Polls every 0.1 s until WaitForSync or BreakSync clears pauseRequest, then applies the held
    /// reply.
    /// </summary>
    static IEnumerator ContinueAfterPauseRequest(List<TelteVel.Interface.GameSaveDescription> allSaves)
    {
        Debug.LogError("ContinueAfterPauseRequest");
        while (pauseRequest)
        {
            yield return new WaitForSeconds(0.1f);
        }
        Debug.LogError("After pauseRequest ContinueAfterPauseRequest");
        AfterRequestDone(allSaves);
    }
    /// <summary>
    /// Stores the reply in _gSaves, which releases SynchronizeSaves. The outstanding flag is
    /// cleared first so the watchdog no longer shows its dialog. An empty list is stored as is, and
    /// SynchronizeSaves then uploads every local file; a null list or a platform that is no longer
    /// ready stores null instead.
    /// </summary>
    static void AfterRequestDone(List<TelteVel.Interface.GameSaveDescription> allSaves)
    {
        WaitForDescriptionsLoaded = false;
        Debug.LogError("DescriptionsLoaded after: " + (DateTime.Now - RequestDateTime).TotalSeconds.ToString("0.00"));
        Debug.Log("[InGameSaveManager]DescriptionsLoaded() Descriptions loaded successfully");
        if (CloudConnectionState == TelteVel.ConnectionState.Disconnected)
        {
            return;
        }
        if (PlatformConnected && allSaves != null && TelteVel.GamingPlatformManager.GameSaves.Initialized)
        {
            _gSaves = allSaves;
            Debug.Log("There was " + _gSaves.Count + " saves");
        }
        else
        {
            _gSaves = null;
            Debug.Log("There was no saves");
        }
    }
    /// <summary>
    /// Deletes one save on the cloud by title. The title is rewritten to the flattened form
    /// AddSaveToCloud uploads; for example SLOT1/BeatCopInDaySaves18/BeatCopInDaySave03_0905.json
    /// becomes SLOT1__BeatCopInDaySaves18__BeatCopInDaySave03_0905.json.
    /// </summary>
    static void DeleteSaveOnCloud(TelteVel.Interface.GameSaveDescription saveDesc)
    {
        // CreateSaveDescForSave returns null for a missing file, and then there is nothing to delete.
        if (saveDesc == null)
        {
            return;
        }
        string title = saveDesc.Title;
        Debug.LogError("DeleteSaveOnCloud");
        if (CloudConnectionState == TelteVel.ConnectionState.Disconnected)
        {
            return;
        }
        if (PlatformConnected && TelteVel.GamingPlatformManager.GameSaves.Initialized)
        {
            Debug.Log("[InGameSaveManager]Delete save: " + title + " " + (_gSaves == null ? 0 : _gSaves.Count));
            // Both '/' and the platform separator are replaced, so the name sent equals the
            // flattened title that was uploaded whichever separator the local title used.
            if (title.Contains("/") || title.Contains("" + Path.DirectorySeparatorChar))
            {
                title = title.Replace("/", "__").Replace(Path.DirectorySeparatorChar + "" , "__");
                Debug.Log("[InGameSaveManager]DeleteSaveOnCloud()" + title);
            }
            TelteVel.GamingPlatformManager.GameSaves.DeleteSavedGame(title);
        }

    }
    /// <summary>
    /// Re-uploads a changed save through AddSaveToCloud, after the same connection checks that
    /// AddSaveToCloud makes again.
    /// </summary>
    static void ModificateSaveOnCloud(TelteVel.Interface.GameSaveDescription saveDesc)
    {
        Debug.LogError("ModificateSaveOnCloud");
        if (CloudConnectionState == TelteVel.ConnectionState.Disconnected)
        {
            return;
        }
        if (PlatformConnected && TelteVel.GamingPlatformManager.GameSaves.Initialized)
        {
            Debug.Log("[InGameSaveManager]Modificate save: " + saveDesc.Title + " " + (_gSaves == null ? 0 : _gSaves.Count));
            AddSaveToCloud(saveDesc);
        }
    }
    /// <summary>
    /// Uploads one local file as a cloud save. The title is first used as a path relative to
    /// Profiles to read the bytes, then flattened for the cloud. Titles containing BLAD come from
    /// GetSaveFolder when a path lies in neither save folder, and are not uploaded.
    /// </summary>
    static void AddSaveToCloud(TelteVel.Interface.GameSaveDescription saveDesc)
    {
        Debug.LogError("AddSaveToCloud");
        if (saveDesc.Title.Contains("BLAD"))
        {
            return;
        }
        if (CloudConnectionState == TelteVel.ConnectionState.Disconnected)
        {
            return;
        }
        if (PlatformConnected && TelteVel.GamingPlatformManager.GameSaves.Initialized)
        {
            Debug.Log("[InGameSaveManager]Add save: " + saveDesc.Title + " " + (_gSaves == null ? 0 : _gSaves.Count));
            // A missing local file is skipped, since there is nothing to upload.
            string localPath = Application.persistentDataPath + Path.DirectorySeparatorChar + "Profiles" + Path.DirectorySeparatorChar + saveDesc.Title;
            if (!File.Exists(localPath))
            {
                return;
            }
            // The whole file is read into memory and sent in one piece.
            byte[] data = File.ReadAllBytes(localPath);
            Debug.Log("[InGameSaveManager]Wysylam " + data.Length + " bytow");
            TelteVel.Interface.GameSave mynewSave = new TelteVel.Interface.GameSave();
            mynewSave.SaveDescription = saveDesc;
            mynewSave.Data = data;


            // TotalPlayedTime is overwritten with the ticks, in 100 ns units, elapsed since a
            // fixed reference date, so it rises with wall-clock time rather than with play time.
            mynewSave.SaveDescription.TotalPlayedTime = (DateTime.Now - new DateTime(2018, 1, 1)).Ticks;

            // Flattening comes after the file read, because the local path above needs the real
            // separators.
            if (mynewSave.SaveDescription.Title.Contains("/") || mynewSave.SaveDescription.Title.Contains("" + Path.DirectorySeparatorChar))
            {
                mynewSave.SaveDescription.Title = mynewSave.SaveDescription.Title.Replace("/", "__").Replace(Path.DirectorySeparatorChar + "" , "__");
                Debug.Log("[InGameSaveManager]AddSaveToCloud()" + mynewSave.SaveDescription.Title);
            }
            TelteVel.GamingPlatformManager.GameSaves.SaveGame(mynewSave);
        }
    }
    /// <summary>
    /// Picks the ProfileInfo entries out of a save list by substring, which matches both local
    /// titles with separators and flattened cloud titles. A null list gives an empty list, and null
    /// items are skipped with a log.
    /// </summary>
    static List<TelteVel.Interface.GameSaveDescription> GetProfileInfos(List<TelteVel.Interface.GameSaveDescription> saves)
    {
        Debug.LogError("GetProfileInfos");
        List<TelteVel.Interface.GameSaveDescription> ProfilInfoList = new List<TelteVel.Interface.GameSaveDescription>();
        Debug.Log("[InGameSaveManager]GetProfileInfos() START");
        if (saves == null)
        {
            Debug.LogError("[InGameSaveManager]GetProfileInfos() saves was null");
            return ProfilInfoList;
        }
        foreach (var saveDesc in saves)
        {
            if (saveDesc == null)
            {
                Debug.LogError("[InGameSaveManager]GetProfileInfos() item was null");
                continue;
            }
            if (saveDesc.Title.Contains("ProfileInfo"))
            {
                ProfilInfoList.Add(saveDesc);
            }
        }
        Debug.Log("[InGameSaveManager]GetProfileInfos() END");
        return ProfilInfoList;
    }
    /// <summary>
    /// Finds the SLOT1 ProfileInfo entry on each side and compares them; only SLOT1 is examined. If
    /// several titles match, the last one wins; if none does, a freshly constructed description is
    /// passed, which CompareProfiles treats as missing when its TextDescription is null. The
    /// coroutine then polls every 0.1 s until the chosen upload, resync or download clears
    /// notEndYet.
    /// </summary>
    static IEnumerator CompareProfilesInfos(List<TelteVel.Interface.GameSaveDescription> localProfiles, List<TelteVel.Interface.GameSaveDescription> cloudProfiles)
    {
        Debug.LogError("CompareProfilesInfos");
        TelteVel.Interface.GameSaveDescription localProfile1 = new TelteVel.Interface.GameSaveDescription();
        TelteVel.Interface.GameSaveDescription cloudProfile1 = new TelteVel.Interface.GameSaveDescription();

        foreach (var localProf in localProfiles)
        {
            if (localProf.Title.Contains("SLOT1"))
            {
                Debug.Log("[InGameSaveManager]Local found");
                localProfile1 = localProf;
            }
        }
        foreach (var cloudProf in cloudProfiles)
        {
            if (cloudProf.Title.Contains("SLOT1"))
            {
                Debug.Log("[InGameSaveManager]Cloud found");
                cloudProfile1 = cloudProf;
            }
        }
        Debug.Log("[InGameSaveManager]Compare L1");

        CompareProfiles(localProfile1, cloudProfile1);
        while (notEndYet)
        {
            yield return new WaitForSeconds(0.1f);
        }
    }
    /// <summary>
    /// Completion flag shared by CompareProfiles, LoadGameSaveCoroutines, CompareProfilesInfos and
    /// SynchronizeSaves: the last two poll it, and it is cleared once an upload or resync has been
    /// issued or a download sequence has finished.
    /// </summary>
    private static bool notEndYet = true;
    /// <summary>
    /// Raised by CloudSaveClearCoroutine while it waits for DescriptionsLoadedAndroid to store a
    /// fresh list.
    /// </summary>
    private static bool waitForAndroidCloud = false;
    /// <summary>
    /// Decides the sync direction from the last-save times carried as text in each ProfileInfo
    /// description. A missing or older local time downloads the cloud slot; a missing or older
    /// cloud time uploads the local slot; equal times keep both and only prune cloud entries
    /// without a local counterpart. For example local 10:00 and cloud 12:00 on the same day give
    /// localTime &lt; cloudTime, so DownloadProfile(cloudProfile) runs.
    /// </summary>
    private static void CompareProfiles(TelteVel.Interface.GameSaveDescription localProfile, TelteVel.Interface.GameSaveDescription cloudProfile)
    {
        Debug.LogError("CompareProfiles");
        DateTime localTime = new DateTime();
        DateTime cloudTime = new DateTime();
        bool localNull = false;
        bool cloudNull = false;

        Debug.Log("[InGameSaveManager]" + localProfile.Title + " " + localProfile.TextDescription + "<>" + cloudProfile.Title + " " + cloudProfile.TextDescription);
        // A local ProfileInfo entry found by the scan has text, because its time comes from
        // GetTimeFromProfileInfo, which gives DateTime.MinValue when the file is missing; such a
        // profile compares older than any cloud time and is downloaded.
        if (localProfile != null && localProfile.TextDescription != null)
        {
            // Written and read in the invariant culture, so devices with other cultures agree.
            localTime = DateTime.Parse(localProfile.TextDescription, CultureInfo.InvariantCulture);
        }
        else
        {
            localNull = true;
        }
        if (cloudProfile != null && cloudProfile.TextDescription != null)
        {
            cloudTime = DateTime.Parse(cloudProfile.TextDescription, CultureInfo.InvariantCulture);
        }
        else
        {
            cloudNull = true;
        }

        // With neither side present there is nothing to compare.
        if (localNull && cloudNull)
        {
            Debug.LogError("local and cloud are empty");
            return;
        }
        // The download branches leave notEndYet for LoadGameSaveCoroutines to clear after every
        // file has arrived; the upload and equal branches clear it here because all their platform
        // calls are made before they return.
        if (localNull)
        {
            Debug.Log("[InGameSaveManager]Cloud profile is newer, download saves from cloud for:" + localProfile.Title);
            DownloadProfile(cloudProfile);
        }
        else if (cloudNull)
        {
            Debug.Log("[InGameSaveManager]Local profile is newer, upload saves to cloud for:" + localProfile.Title);
            UploadProfile(localProfile);
            notEndYet = false;
        }
        else if (localTime < cloudTime)
        {
            Debug.Log("[InGameSaveManager]Cloud profile is newer, download saves from cloud for:" + localProfile.Title);
            DownloadProfile(cloudProfile);
        }
        else if (localTime > cloudTime)
        {
            Debug.Log("[InGameSaveManager]Local profile is newer, upload saves to cloud for:" + localProfile.Title);
            UploadProfile(localProfile);
            notEndYet = false;
        }
        else if (localTime == cloudTime)
        {
            Debug.Log("[InGameSaveManager]Local and Cloud Profile are same, do nothing");
            ResynchronizeProfile(localProfile, cloudProfile);
            notEndYet = false;
        }
    }

    /// <summary>
    /// Prunes the cloud after equal timestamps: builds the titles a push of this slot would upload,
    /// each file one folder down plus ProfileInfo.json, flattens them and deletes every cloud entry
    /// whose title matches none. All of _gSaves is checked against this one slot's titles.
    /// </summary>
    private static void ResynchronizeProfile(TelteVel.Interface.GameSaveDescription local, TelteVel.Interface.GameSaveDescription cloud)
    {
        Debug.LogError("ResynchronizeProfile");
        if (CloudConnectionState == TelteVel.ConnectionState.Disconnected)
        {
            return;
        }

        // The slot is the first of SLOT1, SLOT2, SLOT3 found in the title; with none,
        // profileNumber stays empty and the folder is Profiles itself.
        string profileNumber = string.Empty;
        if (local.Title.Contains("SLOT1"))
        {
            profileNumber = "SLOT1"; ;
        }
        else if (local.Title.Contains("SLOT2"))
        {
            profileNumber = "SLOT2";
        }
        else if (local.Title.Contains("SLOT3"))
        {
            profileNumber = "SLOT3";
        }
        DirectoryInfo profileFolder = new DirectoryInfo(Application.persistentDataPath + Path.DirectorySeparatorChar + "Profiles" + Path.DirectorySeparatorChar + profileNumber);
        List<TelteVel.Interface.GameSaveDescription> localSaves = new List<TelteVel.Interface.GameSaveDescription>();
        string daveTitle = profileFolder.Name;
        //Save folders
        foreach (DirectoryInfo folder in profileFolder.GetDirectories())
        {
            daveTitle = profileFolder.Name + Path.DirectorySeparatorChar + folder.Name;
            foreach (FileInfo file in folder.GetFiles())
            {
                daveTitle = profileFolder.Name + Path.DirectorySeparatorChar + folder.Name + Path.DirectorySeparatorChar + file.Name;
                TelteVel.Interface.GameSaveDescription profileInfo = new TelteVel.Interface.GameSaveDescription();
                profileInfo.Title = daveTitle;
                profileInfo.TextDescription = daveTitle;
                localSaves.Add(profileInfo);
            }
        }
        daveTitle = profileFolder.Name + Path.DirectorySeparatorChar + "ProfileInfo.json";
        TelteVel.Interface.GameSaveDescription profileInfoN = new TelteVel.Interface.GameSaveDescription();
        profileInfoN.Title = daveTitle;
        // The time comes from SLOT1's ProfileInfo file whichever slot is being processed.
        profileInfoN.TextDescription = GetTimeFromProfileInfo().ToString(CultureInfo.InvariantCulture);
        localSaves.Add(profileInfoN);

        List<TelteVel.Interface.GameSaveDescription> shouldBeMultipleSavesWithLast = new List<TelteVel.Interface.GameSaveDescription>();

        foreach (var cloudsave in _gSaves)
        {
            // Titles are compared with ordinary string equality, so case and separators must match
            // exactly.
            if (localSaves.Any(x => x.Title.Replace("/", "__").Replace(Path.DirectorySeparatorChar + "" , "__") == cloudsave.Title) == false)
            {
                shouldBeMultipleSavesWithLast.Add(cloudsave);
            }
        }
        // Deletions run over an array copy, last entry first.
        GameSaveDescription[] helparray = shouldBeMultipleSavesWithLast.ToArray();
        for (int a = helparray.Length - 1; a >= 0; a--)
        {
            DeleteSaveOnCloud(helparray[a]);

        }
    }

    /// <summary>
    /// Replaces the cloud copy of a slot with the local one: every cloud entry whose title contains
    /// the slot name is deleted, then the whole slot folder is pushed. If the slot name is empty,
    /// Contains of an empty string is true for every title, so all cloud entries are deleted.
    /// </summary>
    private static void UploadProfile(TelteVel.Interface.GameSaveDescription profileInfo)
    {
        Debug.LogError("UploadProfile");
        if (CloudConnectionState == TelteVel.ConnectionState.Disconnected)
        {
            return;
        }

        string profileNumber = string.Empty;

        if (profileInfo.Title.Contains("SLOT1"))
        {
            profileNumber = "SLOT1"; ;
        }
        else if (profileInfo.Title.Contains("SLOT2"))
        {
            profileNumber = "SLOT2";
        }
        else if (profileInfo.Title.Contains("SLOT3"))
        {
            profileNumber = "SLOT3";
        }
        DirectoryInfo UploadProfileFolder = new DirectoryInfo(Application.persistentDataPath + Path.DirectorySeparatorChar + "Profiles" + Path.DirectorySeparatorChar + profileNumber);
        List<TelteVel.Interface.GameSaveDescription> saveToDelete = new List<TelteVel.Interface.GameSaveDescription>();
        foreach (var item in _gSaves)
        {
            if (item.Title.Contains(profileNumber))
            {
                saveToDelete.Add(item);
            }

        }
        GameSaveDescription[] helparray = saveToDelete.ToArray();
        for (int a = helparray.Length - 1; a >= 0; a--)
        {
            DeleteSaveOnCloud(helparray[a]);
        }
        PushProfileFolderToCloud(UploadProfileFolder);
    }


    /// <summary>
    /// Selects the cloud entries whose title contains the slot name and downloads them in sequence;
    /// the bytes are written to disk by LoadGameSaveResult, not here.
    /// </summary>
    private static void PullProfileFolderFromCloud(DirectoryInfo profileFolder, string profileFolderName)
    {
        Debug.LogError("PullProfileFolderFromCloud");
        if (CloudConnectionState == TelteVel.ConnectionState.Disconnected)
        {
            return;
        }
        List<TelteVel.Interface.GameSaveDescription> saveDescriptionsToLoad = new List<TelteVel.Interface.GameSaveDescription>();
        foreach (var item in _gSaves)
        {
            if (item.Title.Contains(profileFolderName))
            {
                saveDescriptionsToLoad.Add(item);
            }

        }
        Game.Instance.StartCoroutine(LoadGameSaveCoroutines(saveDescriptionsToLoad));
    }
    /// <summary>
    /// Issues LoadGame requests one by one, waiting each frame until LoadGameSaveResult clears
    /// loadingSave before the next. After the last reply it rewrites the local descriptions index
    /// and clears notEndYet, releasing CompareProfilesInfos and SynchronizeSaves.
    /// </summary>
    private static IEnumerator LoadGameSaveCoroutines(List<TelteVel.Interface.GameSaveDescription> profileSaves)
    {
        Debug.LogError("LoadGameSaveCoroutines");
        foreach (var item in profileSaves)
        {
            while (loadingSave)
            {
                yield return null;
            }
            Debug.Log("[InGameSaveManager]Looking for " + item.Title + " on icloud");
            loadingSave = true;
            TelteVel.GamingPlatformManager.GameSaves.LoadGame(item.Title);
        }
        while (loadingSave)
        {
            yield return null;
        }
        GameSavesDescriptionsFileControl();
        notEndYet = false;
    }

    /// <summary>
    /// Uploads a slot: every file one folder below the slot, plus ProfileInfo.json described by its
    /// last-save time. Other files lying directly in the slot folder are not listed, and a listed
    /// file that is missing is skipped by AddSaveToCloud.
    /// </summary>
    private static void PushProfileFolderToCloud(DirectoryInfo slotFolder)
    {
        Debug.LogError("PushProfileFolderToCloud");
        if (CloudConnectionState == TelteVel.ConnectionState.Disconnected)
        {
            return;
        }
        List<TelteVel.Interface.GameSaveDescription> localSaves = new List<TelteVel.Interface.GameSaveDescription>();
        string title = slotFolder.Name;
        //Save folders
        foreach (DirectoryInfo folder in slotFolder.GetDirectories())
        {
            title = slotFolder.Name + Path.DirectorySeparatorChar + folder.Name;
            foreach (FileInfo file in folder.GetFiles())
            {
                title = slotFolder.Name + Path.DirectorySeparatorChar + folder.Name + Path.DirectorySeparatorChar + file.Name;
                TelteVel.Interface.GameSaveDescription profileInfo = new TelteVel.Interface.GameSaveDescription();
                profileInfo.Title = title;
                profileInfo.TextDescription = title;
                localSaves.Add(profileInfo);
            }
        }
        title = slotFolder.Name + Path.DirectorySeparatorChar + "ProfileInfo.json";
        TelteVel.Interface.GameSaveDescription profileInfoN = new TelteVel.Interface.GameSaveDescription();
        profileInfoN.Title = title;
        profileInfoN.TextDescription = GetTimeFromProfileInfo().ToString(CultureInfo.InvariantCulture);
        localSaves.Add(profileInfoN);

        foreach (var item in localSaves)
        {
            AddSaveToCloud(item);
        }
    }
    /// <summary>
    /// Replaces a local slot with the cloud copy. ClearProfile deletes the slot's local files
    /// before any download is requested but keeps the subfolders, which LoadGameSaveResult needs
    /// because File.WriteAllBytes does not create folders.
    /// </summary>
    private static void DownloadProfile(TelteVel.Interface.GameSaveDescription profileInfo)
    {
        Debug.LogError("DownloadProfile");
        if (CloudConnectionState == TelteVel.ConnectionState.Disconnected)
        {
            return;
        }
        string profileNumber = string.Empty;

        if (profileInfo.Title.Contains("SLOT1"))
        {
            profileNumber = "SLOT1"; ;
        }
        else if (profileInfo.Title.Contains("SLOT2"))
        {
            profileNumber = "SLOT2";
        }
        else if (profileInfo.Title.Contains("SLOT3"))
        {
            profileNumber = "SLOT3";
        }
        DirectoryInfo DownloadProfileFolder = new DirectoryInfo(Application.persistentDataPath + Path.DirectorySeparatorChar + "Profiles" + Path.DirectorySeparatorChar + profileNumber);
        ClearProfile(DownloadProfileFolder);

        PullProfileFolderFromCloud(DownloadProfileFolder, profileNumber);
    }
    /// <summary>
    /// Main sync coroutine started by CheckCloudSaves. It waits for _gSaves, subscribes
    /// LoadGameSaveResult for downloads, lists every local file under each slot folder, and either
    /// uploads everything when the cloud list is empty or hands the ProfileInfo entries to
    /// CompareProfilesInfos. It ends once notEndYet is cleared and the platform reports it is no
    /// longer synchronizing, then refreshes the main menu buttons.
    /// </summary>
    private static IEnumerator SynchronizeSaves()
    {
        Debug.LogError("SynchronizeSaves");
        if (CloudConnectionState == TelteVel.ConnectionState.Disconnected)
        {
            Synchronizing = false;
            yield break;
        }
        while (_gSaves == null)
        {
            yield return new WaitForSeconds(0.1f);
        }
        Synchronizing = true;
        syncStartTime = DateTime.Now;

        Debug.Log("[InGameSaveManager]SynchronizeSaves() I found " + _gSaves.Count + " saves on cloud");
        // Subscribed before any download is started below, so no LoadGame reply is missed.
        TelteVel.GamingPlatformManager.GameSaves.LoadGameSaveResult += LoadGameSaveResult;

        string path = Application.persistentDataPath + Path.DirectorySeparatorChar + "Profiles";

        string fullPath = path + Path.DirectorySeparatorChar + gameSavesDescriptionsFileName;

        string fullPathh = path + Path.DirectorySeparatorChar + gameSavesDescriptionsFileName;
        // Run before the scan; GetDirectories throws if the Profiles folder does not exist.
        ProfileChooser.SetStandardFolderStruct();
        DirectoryInfo profilesDirectoryInfo = new DirectoryInfo(path);
        List<TelteVel.Interface.GameSaveDescription> localSaves = new List<TelteVel.Interface.GameSaveDescription>();

        //Save folders
        foreach (DirectoryInfo slotFolder in profilesDirectoryInfo.GetDirectories())
        {
            // Titles here use real separators; AddSaveToCloud flattens them on upload.
            string title = slotFolder.Name;
            foreach (DirectoryInfo folder in slotFolder.GetDirectories())
            {
                title = slotFolder.Name + Path.DirectorySeparatorChar + folder.Name;
                foreach (FileInfo file in folder.GetFiles())
                {
                    title = slotFolder.Name + Path.DirectorySeparatorChar + folder.Name + Path.DirectorySeparatorChar + file.Name;
                    TelteVel.Interface.GameSaveDescription profileInfo = new TelteVel.Interface.GameSaveDescription();
                    profileInfo.Title = title;
                    profileInfo.TextDescription = title;
                    localSaves.Add(profileInfo);
                }
            }
            title = slotFolder.Name + Path.DirectorySeparatorChar + "ProfileInfo.json";
            TelteVel.Interface.GameSaveDescription profileInfoN = new TelteVel.Interface.GameSaveDescription();
            profileInfoN.Title = title;
            // Every slot's ProfileInfo entry carries SLOT1's last-save time, since
            // GetTimeFromProfileInfo reads only that file.
            profileInfoN.TextDescription = GetTimeFromProfileInfo().ToString(CultureInfo.InvariantCulture);
            localSaves.Add(profileInfoN);
        }

        Debug.Log("[InGameSaveManager]SynchronizeSaves() I found " + localSaves.Count + " saves on local device");
        // An empty cloud list means a first upload: every local entry is pushed and the compare
        // step is skipped.
        if (_gSaves.Count == 0)
        {
            foreach (var tosave in localSaves)
            {
                AddSaveToCloud(tosave);
            }
            notEndYet = false;
        }
        else
        {
            List<TelteVel.Interface.GameSaveDescription> cloudProfiles = GetProfileInfos(_gSaves);
            List<TelteVel.Interface.GameSaveDescription> localProfiles = GetProfileInfos(localSaves);
            Game.Instance.StartCoroutine(CompareProfilesInfos(localProfiles, cloudProfiles));
        }
        // Waits for the compare or upload step, then for the platform's own Synchronizing flag, so
        // the menu is refreshed only after the platform reports it is idle.
        while (notEndYet)
        {
            yield return new WaitForSeconds(0.1f);
        }
        while (TelteVel.GamingPlatformManager.GameSaves.Synchronizing)
        {
            yield return null;
        }
        TimeSpan temp = DateTime.Now - syncStartTime;
        // Fields are printed without padding, so 1 min 5 s 30 ms is logged as 1.5.30.
        Debug.LogError("[InGameSaveManager]SynchronizeSaves() Sync Time = " + temp.Minutes + "." + temp.Seconds + "." + temp.Milliseconds);
        // Any exception from the menu refresh is discarded so Synchronizing is still cleared
        // below.
        try
        {
            MainMenu.Instance.checkButtons();
        }
        catch
        {

        }
        Synchronizing = false;

    }

    /// <summary>
    /// Checks that a downloaded cloud save can be read, by the same rules as
    /// CheckIfFileIsSavedProperly but from memory. The type comes from the title, tested as
    /// ProfileInfo, then BeatCopSave, then BeatCopInDaySave. Profile and in-day saves must be zips
    /// with a ProfileInfo or Save entry holding JSON; day saves are plain UTF-8 JSON. The
    /// deserialized value is discarded; only success matters.
    /// </summary>
    private static bool CheckIfDownloadIsProper(TelteVel.Interface.GameSave obj)
    {
        SaveType saveType;
        if (obj.SaveDescription.Title.Contains("ProfileInfo"))
        {
            saveType = SaveType.Profile;
        }
        else if (obj.SaveDescription.Title.Contains("BeatCopSave"))
        {
            saveType = SaveType.DaySave;
        }
        else if (obj.SaveDescription.Title.Contains("BeatCopInDaySave"))
        {
            saveType = SaveType.InDaySave;
        }
        else
        {
            Debug.LogError("We tried to operate on cloud save which doesnt exist ?");
            return false;
        }
        switch (saveType)
        {
            case SaveType.Profile:
                try
                {
                    using (Stream input = new MemoryStream(obj.Data))
                    {
                        using (ZipFile zip = ZipFile.Read(input))
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {
                                using (StreamReader sr = new StreamReader(ms))
                                {
                                    // A zip without this entry fails at Extract, and the catch
                                    // below turns that into false.
                                    zip["ProfileInfo"].Extract(ms);
                                    ms.Position = 0;
                                    string Opened_Json = (string)sr.ReadToEnd();
                                    InGameSaveManager.ProfileInfoStruct mynew = JsonConvert.DeserializeObject<InGameSaveManager.ProfileInfoStruct>(Opened_Json);
                                    return true;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Problem with file: " + obj.SaveDescription.Title + ", Cannot unzip or cannot deserialize (look at error message below))");
                    Debug.LogError(e.Message);
                    return false;
                }

            case SaveType.DaySave:

                try
                {
                    using (Stream input = new MemoryStream(obj.Data))
                    {
                        // Each Read fills the rest of the buffer; once numBytesRead reaches length
                        // the requested count is 0, Read returns 0 and the loop stops.
                        int length = (int)input.Length;
                        byte[] bytes = new byte[length];
                        int numBytesToRead = (int)length;
                        int numBytesRead = 0;
                        int n;
                        while ((n = input.Read(bytes, numBytesRead, numBytesToRead - numBytesRead)) > 0)
                        {
                            numBytesRead += n;
                        }

                        // put the bytes into a string        
                        System.Text.Encoding encoding = new System.Text.UTF8Encoding();
                        string json = encoding.GetString(bytes);
                        // Empty data gives an empty string and counts as unreadable.
                        if (json.Length > 0)
                        {
                            Globals.SavedData SD = JsonConvert.DeserializeObject<Globals.SavedData>(json);
                            return true;
                        }
                        else
                        {
                            Debug.LogWarning("[Globals] Saved game could not be loaded");
                            return false;
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Problem with file: " + obj.SaveDescription.Title + ", Cannot deserialize (look at error message below))");
                    Debug.LogError(e.Message);
                    return false;
                }


            case SaveType.InDaySave:
                try
                {
                    using (Stream input = new MemoryStream(obj.Data))
                    {
                        using (ZipFile zip = ZipFile.Read(input))
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {
                                using (StreamReader sr = new StreamReader(ms))
                                {
                                    zip["Save"].Extract(ms);
                                    ms.Position = 0;
                                    string Opened_Json = (string)sr.ReadToEnd();
                                    InGameSaveManager.StructToSave mynew = JsonConvert.DeserializeObject<InGameSaveManager.StructToSave>(Opened_Json);
                                    return true;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Problem with file: " + obj.SaveDescription.Title + ", Cannot unzip or cannot deserialize (look at error message below))");
                    Debug.LogError(e.Message);
                    return false;
                }
            // SaveType has only the three cases above, so this branch is reached only if the enum
            // gains a member.
            default:
                Debug.LogError("This should never ever happen");
                return false;
        };
    }
    /// <summary>
    /// Same check as CheckIfDownloadIsProper for a file on disk, with its type given by the caller.
    /// </summary>
    static bool CheckIfFileIsSavedProperly(string path, SaveType type)
    {
        switch (type)
        {
            case SaveType.Profile:
                try
                {
                    using (ZipFile zip = ZipFile.Read(path))
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (StreamReader sr = new StreamReader(ms))
                            {
                                zip["ProfileInfo"].Extract(ms);
                                ms.Position = 0;
                                string Opened_Json = (string)sr.ReadToEnd();
                                InGameSaveManager.ProfileInfoStruct mynew = JsonConvert.DeserializeObject<InGameSaveManager.ProfileInfoStruct>(Opened_Json);
                                return true;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Problem with file: " + path + ", Cannot unzip or cannot deserialize (look at error message below))");
                    Debug.LogError(e.Message);
                    return false;
                }

            case SaveType.DaySave:

                try
                {
                    // FileMode.Open throws for a missing file, which the catch reports as
                    // unreadable.
                    using (FileStream DataStream = File.Open(path, FileMode.Open))
                    {
                        int length = (int)DataStream.Length;
                        byte[] bytes = new byte[length];
                        int numBytesToRead = (int)length;
                        int numBytesRead = 0;
                        int n;
                        while ((n = DataStream.Read(bytes, numBytesRead, numBytesToRead - numBytesRead)) > 0)
                        {
                            numBytesRead += n;
                        }

                        // put the bytes into a string        
                        System.Text.Encoding encoding = new System.Text.UTF8Encoding();
                        string json = encoding.GetString(bytes);
                        if (json.Length > 0)
                        {
                            Globals.SavedData SD = JsonConvert.DeserializeObject<Globals.SavedData>(json);
                            return true;
                        }
                        else
                        {
                            Debug.LogWarning("[Globals] Saved game could not be loaded");
                            return false;
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Problem with file: " + path + ", Cannot deserialize (look at error message below))");
                    Debug.LogError(e.Message);
                    return false;
                }


            case SaveType.InDaySave:
                try
                {
                    using (ZipFile zip = ZipFile.Read(path))
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (StreamReader sr = new StreamReader(ms))
                            {
                                zip["Save"].Extract(ms);
                                ms.Position = 0;
                                string Opened_Json = (string)sr.ReadToEnd();
                                InGameSaveManager.StructToSave mynew = JsonConvert.DeserializeObject<InGameSaveManager.StructToSave>(Opened_Json);
                                return true;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Problem with file: " + path + ", Cannot unzip or cannot deserialize (look at error message below))");
                    Debug.LogError(e.Message);
                    return false;
                }
            default:
                Debug.LogError("This should never ever happen");
                return false;
        };
    }
    /// <summary>
    /// Download handler subscribed by SynchronizeSaves. It turns a cloud title back into a path
    /// under Profiles, writes the bytes there, then clears loadingSave so LoadGameSaveCoroutines
    /// can request the next file. A null save writes nothing but still clears the flag.
    /// </summary>
    static void LoadGameSaveResult(TelteVel.Interface.GameSave gameSave)
    {
        Debug.LogError("LoadGameSaveResult");
        try
        {
            if (gameSave != null)
            {
                Debug.Log("[InGameSaveManager]Received " + gameSave.Data.Length + " bytes for " + gameSave.SaveDescription.Title);
                string path = Path.Combine(Application.persistentDataPath, "Profiles");

                // Reverses the upload flattening and maps the spelling BeatCopInDaysaves18 to
                // BeatCopInDaySaves18. Example:
                // SLOT1__BeatCopInDaySaves18__BeatCopInDaySave03_0905.json becomes
                // SLOT1/BeatCopInDaySaves18/BeatCopInDaySave03_0905.json on a platform using '/'.
                string StandardPath = (gameSave.SaveDescription.Title.Replace("BeatCopInDaysaves18", "BeatCopInDaySaves18").Replace("__", "" + Path.DirectorySeparatorChar));

                string FullPatch = Path.Combine(path, StandardPath);
                // The root gets exactly one trailing separator, so a sibling folder such as
                // ProfilesOld does not pass the prefix test.
                string profilesRoot = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // Only titles that resolve inside Profiles are written; one whose .. segments lead
                // outside is logged and skipped. The target folder must already exist, since
                // File.WriteAllBytes does not create folders.
                if (Path.GetFullPath(FullPatch).StartsWith(profilesRoot, StringComparison.Ordinal))
                {
                    File.WriteAllBytes(FullPatch, gameSave.Data);
                }
                else
                {
                    Debug.LogError("[InGameSaveManager]Cloud save " + gameSave.SaveDescription.Title + " does not map to a file inside the Profiles folder, skipped");
                }
            }
            else
            {
                Debug.Log("[InGameSaveManager]No save to Load");
            }
            loadingSave = false;
        }
        catch (Exception e)
        {
            // On failure the whole persistentDataPath tree is logged before the exception is
            // passed on.
            RecursiveDirectorySearchFunction(new DirectoryInfo(Application.persistentDataPath));
            throw e;
        }
    }
    /// <summary>
    /// Logs a folder, then its subfolders depth-first, then its own files.
    /// </summary>
    private static void RecursiveDirectorySearchFunction(DirectoryInfo dir)
    {
        Debug.LogError("RecursiveDirectorySearchFunction");
        Debug.Log(dir.FullName);
        foreach (DirectoryInfo subdir in dir.GetDirectories())
        {
            RecursiveDirectorySearchFunction(subdir);
        }

        foreach (FileInfo fileInfoInCurrentDir in dir.GetFiles())
        {
            Debug.Log(fileInfoInCurrentDir.FullName);
        }
    }
    /// <summary>
    /// Entry point for a cloud sync. The three coroutines start in the same frame and hand over
    /// through shared statics: InitSynchronization sets PlatformConnected, RequestAfterConnection
    /// waits for it and leads to _gSaves being filled, and SynchronizeSaves waits for _gSaves.
    /// Because each stage polls, their start order does not matter.
    /// </summary>
    public static void CheckCloudSaves()
    {
        Debug.LogError("CheckCloudSaves");
        if (CloudConnectionState == TelteVel.ConnectionState.Disconnected)
        {
            return;
        }
        Synchronizing = true;
        if (GamingPlatformManager.GameSaves.Initialized)
        {
            Debug.Log("[InGameSaveManager]CheckCloudSaves() GameSaves initialized");
        }
        else
        {
            Debug.Log("[InGameSaveManager]CheckCloudSaves() GameSaves not initialized yet");
        }
        Game.Instance.StartCoroutine(InitSynchronization());
        Game.Instance.StartCoroutine(RequestAfterConnection());
        Game.Instance.StartCoroutine(SynchronizeSaves());
    }
    /// <summary>
    /// Clears the sync flag when cloud initialization reports failure; success changes nothing.
    /// </summary>
    private static void CloudInitAction(SA.Common.Models.Result result)
    {
        Debug.LogError("CloudInitAction");
        if (result.IsFailed == true)
        {
            Debug.LogError("[InGameSaveManager]CloudInitAction() stop synchronization, u cant InitCloud");
            Synchronizing = false;
        }
    }
    /// <summary>
    /// Rewrites Profiles/BeatCopMainSave.json, the index of every local save file. When the
    /// existence check fails, the write is left to HandleActionPermissionsRequestCompleted, which
    /// runs when the permission request reports back.
    /// </summary>
    public static void GameSavesDescriptionsFileControl()
    {
        Debug.LogError("GameSavesDescriptionsFileControl");
        string path = profileFolderPath + Path.DirectorySeparatorChar + gameSavesDescriptionsFileName;

        ProfileChooser.SetStandardFolderStruct();
        DirectoryInfo profilesDirectoryInfo = new DirectoryInfo(profileFolderPath);
        List<TelteVel.Interface.GameSaveDescription> localSaves = new List<TelteVel.Interface.GameSaveDescription>();
        if (new FileInfo(profileFolderPath).Exists)
        {
            GameSavesDescriptionsCreation(profilesDirectoryInfo, localSaves, path);
        }
        else
        {
            PermissionsManager.ActionPermissionsRequestCompleted += HandleActionPermissionsRequestCompleted;
        }
    }

    /// <summary>
    /// Permission callback; only READ_EXTERNAL_STORAGE is acted on. Granted writes the descriptions
    /// index, a state whose integer value is -1 quits the application, and any other state does
    /// nothing.
    /// </summary>
    private static void HandleActionPermissionsRequestCompleted(AN_GrantPermissionsResult res)
    {
        Debug.Log("CloudGameSaveManager.HandleActionPermissionsRequestCompleted");

        // iterate through requested permissions
        foreach (KeyValuePair<AN_Permission, AN_PermissionState> pair in res.RequestedPermissionsState)
        {
            Debug.Log(pair.Key.ToString() + " / " + pair.Value.ToString());
            if (pair.Key == AN_Permission.READ_EXTERNAL_STORAGE)
            {
                if (pair.Value == AN_PermissionState.GRANTED)
                {
                    string path = profileFolderPath + Path.DirectorySeparatorChar + gameSavesDescriptionsFileName;

                    DirectoryInfo profilesDirectoryInfo = new DirectoryInfo(profileFolderPath);
                    List<TelteVel.Interface.GameSaveDescription> localSaves = new List<TelteVel.Interface.GameSaveDescription>();
                    GameSavesDescriptionsCreation(profilesDirectoryInfo, localSaves, path);
                }
                else if ((int)pair.Value == -1)
                {
                    Application.Quit();
                }
            }
        }
    }

    /// <summary>
    /// Appends a description for each file one folder below each slot, plus one ProfileInfo.json
    /// entry per slot, to the caller's list, then writes that list to fullPath. The list is not
    /// cleared first, so entries already in it are written too.
    /// </summary>
    public static void GameSavesDescriptionsCreation(DirectoryInfo profilesDirectoryInfo, List<TelteVel.Interface.GameSaveDescription> localSaves, string fullPath)
    {
        //Save folders
        foreach (DirectoryInfo slotFolder in profilesDirectoryInfo.GetDirectories())
        {
            string title = slotFolder.Name;
            foreach (DirectoryInfo folder in slotFolder.GetDirectories())
            {
                title = slotFolder.Name + Path.DirectorySeparatorChar + folder.Name;
                foreach (FileInfo file in folder.GetFiles())
                {
                    title = slotFolder.Name + Path.DirectorySeparatorChar + folder.Name + Path.DirectorySeparatorChar + file.Name;
                    TelteVel.Interface.GameSaveDescription profileInfo = new TelteVel.Interface.GameSaveDescription();
                    profileInfo.Title = title;
                    profileInfo.TextDescription = title;
                    localSaves.Add(profileInfo);
                }
            }
            title = slotFolder.Name + Path.DirectorySeparatorChar + "ProfileInfo.json";
            TelteVel.Interface.GameSaveDescription profileInfoN = new TelteVel.Interface.GameSaveDescription();
            profileInfoN.Title = title;
            profileInfoN.TextDescription = GetTimeFromProfileInfo().ToString(CultureInfo.InvariantCulture);
            localSaves.Add(profileInfoN);
        }

        // The indented JSON written here is overwritten by the zip saved to the same path below,
        // so the file ends up as a zip with one BeatCopMainSave entry holding compact JSON.
        using (Stream DataStream = File.Open(fullPath, FileMode.Create))
        {
            string json = JsonConvert.SerializeObject(localSaves, Formatting.Indented);

            System.Text.Encoding encoding = new System.Text.UTF8Encoding();
            byte[] bytes = encoding.GetBytes(json);
            DataStream.Write(bytes, 0, bytes.Length);
        }
        using (ZipFile zip = new ZipFile())
        {
            // -1 turns off Ionic.Zip's parallel deflate for this archive.
            zip.ParallelDeflateThreshold = -1;
            zip.AddEntry("BeatCopMainSave", JsonConvert.SerializeObject(localSaves, Formatting.None));
            zip.Save(fullPath);
        }
    }
    /// <summary>
    /// Deletes every save on the cloud after fetching a fresh list, running as a coroutine on
    /// Game.Instance.
    /// </summary>
    public static void ClearCloud()
    {
        Debug.LogError("ClearCloud");
        Game.Instance.StartCoroutine(CloudSaveClearCoroutine());
    }
    /// <summary>
    /// Waits until the state is not Disconnected, asks for the current descriptions, waits for
    /// DescriptionsLoadedAndroid to store them, then deletes each by its cloud title as received.
    /// Unlike RequestAfterConnection there is no timeout or dialog.
    /// </summary>
    static IEnumerator CloudSaveClearCoroutine()
    {
        Debug.LogError("CloudSaveClearCoroutine");
        while (CloudConnectionState == TelteVel.ConnectionState.Disconnected)
        {
            yield return new WaitForEndOfFrame();
        }
        waitForAndroidCloud = true;
        TelteVel.GamingPlatformManager.GameSaves.GameSavesDescriptionsLoaded += DescriptionsLoadedAndroid;
        TelteVel.GamingPlatformManager.GameSaves.RequestForGameSavesDescriptions();
        while (waitForAndroidCloud)
        {
            yield return new WaitForEndOfFrame();
        }
        foreach (var item in _gSaves)
        {
            TelteVel.GamingPlatformManager.GameSaves.DeleteSavedGame(item.Title);
        }
    }
    /// <summary>
    /// Reply handler for CloudSaveClearCoroutine: the same storing rule as AfterRequestDone, then
    /// clears waitForAndroidCloud to release the coroutine.
    /// </summary>
    private static void DescriptionsLoadedAndroid(List<TelteVel.Interface.GameSaveDescription> allSaves)
    {

        Debug.LogError("DescriptionsLoadedAndroid");
        Debug.Log("DescriptionsLoaded Done");
        if (CloudConnectionState == TelteVel.ConnectionState.Disconnected)
        {
            return;
        }
        if (PlatformConnected && allSaves != null && TelteVel.GamingPlatformManager.GameSaves.Initialized)
        {
            Debug.Log("Was saves");
            _gSaves = allSaves;
        }
        else
        {
            Debug.Log("Wasnt save");
            _gSaves = null;
        }
        waitForAndroidCloud = false;
    }
    /// <summary>
    /// Builds the description of a local save file, titled SLOT1, save folder and file name joined
    /// with real separators; the slot is SLOT1 whatever folder the file is in. Example:
    /// .../SLOT1/BeatCopInDaySaves18/BeatCopInDaySave03_0905.json gives
    /// SLOT1/BeatCopInDaySaves18/BeatCopInDaySave03_0905.json. A missing file gives null, so a
    /// cloud delete must be built before the local file is removed.
    /// </summary>
    static TelteVel.Interface.GameSaveDescription CreateSaveDescForSave(FileInfo saveFile)
    {
        Debug.LogError("CreateSaveDescForSave");
        string title;

        if (saveFile != null && File.Exists(saveFile.FullName))
        {
            title = "SLOT1" + Path.DirectorySeparatorChar + GetSaveFolder(saveFile.FullName) + Path.DirectorySeparatorChar + saveFile.Name;
        }
        else
        {
            Debug.LogError("[InGameSaveManager] File: " + (saveFile != null ? saveFile.FullName : "null") + " does not exist.");
            return null;
        }
        return new TelteVel.Interface.GameSaveDescription() { Title = title, TextDescription = title };
    }
    /// <summary>
    /// ProfileInfo description whose text is the last-save time in invariant culture, the value
    /// CompareProfiles parses.
    /// </summary>
    static TelteVel.Interface.GameSaveDescription CreateSaveDescForProfInfo()
    {
        Debug.LogError("CreateSaveDescForProfInfo");
        return new TelteVel.Interface.GameSaveDescription() { Title = "SLOT1" + Path.DirectorySeparatorChar + "ProfileInfo.json", TextDescription = GetTimeFromProfileInfo().ToString(CultureInfo.InvariantCulture) };
    }

    public enum CloudChangeMode
    {
        Delete, Add, Modificate
    };
    /// <summary>
    /// Mirrors one local file change to the cloud, then re-uploads ProfileInfo whatever the mode,
    /// so the cloud last-save time follows every change. The file must still exist for Delete,
    /// since CreateSaveDescForSave returns null otherwise; SwitchGameOver calls this before
    /// deleting the file.
    /// </summary>
    public static void updateSaveAndProfileInfoOnCloud(CloudChangeMode whatToDo, FileInfo saveFilePath)
    {
        Debug.LogError("updateSaveAndProfileInfoOnCloud");
        if (CloudConnectionState == TelteVel.ConnectionState.Disconnected)
        {
            return;
        }
        if (whatToDo == CloudChangeMode.Add)
        {
            AddSaveToCloud(CreateSaveDescForSave(saveFilePath));
        }
        else if (whatToDo == CloudChangeMode.Delete)
        {
            DeleteSaveOnCloud(CreateSaveDescForSave(saveFilePath));
        }
        else if (whatToDo == CloudChangeMode.Modificate)
        {
            ModificateSaveOnCloud(CreateSaveDescForSave(saveFilePath));
        }

        ModificateSaveOnCloud(CreateSaveDescForProfInfo());
    }
    /// <summary>
    /// Snapshot of one in-day save, serialized whole by Newtonsoft.Json into the zip's Save entry.
    /// The short field names are the JSON keys, so renaming a field changes the file format, and a
    /// key missing from an older file leaves that field at its default.
    /// </summary>
    public struct StructToSave
    {
        public List<WalkerToSave> AWS;
        public List<WaitEventSave> WES;
        public bool isGarbageManagerActive;
        public bool isTicketActive;
        public bool isCarReportBtnEnabled;
        public bool timeWasPaused;
        public Vector3 PTP;
        public int CD;
        public float GT;
        public float ET;
        public int TR;
        public int TI;
        public int UC;
        public Globals.SavedData SDTS;
        public int AI;
        public CarStatsStruct CS;
        public float lST;
        public List<EventToSave> TE;
        public List<int> TT;
        public Dictionary<string, bool> GA;
        public bool IPD;
        public bool SB;
        public List<int> cAT;
        public List<CarSlot> SEC;
        public Dictionary<string, bool> ParkingSlotMenubuttons;
        public List<NPCEventToSave> AE;
        public List<NPCEventToSave> RE;
        public List<int> DE;
        public List<PersoneEventWithoutGameObject> SETS;
        public Dictionary<string, int> G;
        public Dictionary<string, int> T;
        public Dictionary<Notebook.Tabs, List<Notebook.Entry>> E;
        public Dictionary<int, parkedCar> SL;
        public Dictionary<int, ActorToSaveStructWithoutGameObject> ATS;
        public InteriorManagerStructToSave IMSTS;
        public WantedNPCToSave Wanted;
        public FireToSave FireStructur;
        /// <summary>
        /// Tt is never read; it gives the struct a constructor that runs this capture. It reads the
        /// static fields SaveGameOnDemand fills just before, such as currentDay, gameTime, slots
        /// and actorsToSave, so it must be built after those Save* calls.
        /// </summary>
        public StructToSave(bool Tt = true)
        {
            if (isThereFireToSave)
            {
                FireStructur = SaveFireManager(WholeFire);
            }
            else
            {
                FireStructur = new FireToSave();
            }
            AWS = InGameSaveManager.SaveActiveWalkers();
            WES = InGameSaveManager.SaveWaitEvents();

            isGarbageManagerActive = GarbageManager.IsActive;
            isTicketActive = Belt.Instance.isTicketVisible;
            Belt.Instance.CheckElementAvailability();
            timeWasPaused = Game.Instance.TimePaused;
            // ParkingSlotMenubuttons and GA below take the live dictionaries by reference, so a
            // snapshot kept in sceneDump sees later changes to them; G, T, E, SL and ATS are built
            // as fresh dictionaries instead.
            ParkingSlotMenubuttons = ParkingSlotMenu.buttons;
            isCarReportBtnEnabled = Belt.Instance.isReportCarBtnEnabled;
            PTP = playerTransformPosition;
            CD = currentDay;
            GT = gameTime;
            ET = elapsedTime;
            TR = ticketsRequired;
            GA = Globals.Active;
            TI = ticketsIssued;
            UC = unseenCount;
            SDTS = StandardDataToSave;
            SB = blockSaveInfo;
            AI = actorIndex;
            CS = new CarStatsStruct(true);
            lST = Game.Instance.lastTimeSave;
            TE = new List<EventToSave>();
            // Timer events are stored as EventToSave copies; of the timer NPCs only their times
            // are kept.
            if (timerEvents != null)
            {
                foreach (Story.Event E in timerEvents)
                {
                    TE.Add(GetEventToSave(E));
                }
            }
            TT = new List<int>();
            if (timerNPCs != null)
            {
                foreach (TimerNPC E in timerNPCs)
                {
                    TT.Add(E.time);
                }
            }
            IPD = TrafficManager.Instance.IsParkingDisallowed;
            cAT = new List<int>();
            foreach (int time in HelicopterController.Instance.currentArrivalTimes)
            {
                cAT.Add(time);
            }
            // Only events with day 0 or the saved day CD are kept, the same filter
            // SaveGameOnDemand and LoadGameOnDemand apply.
            AE = new List<NPCEventToSave>();
            foreach (NPCEventToSave eee in activeNPCEvents)
            {
                if (eee.ETS.day == 0 || eee.ETS.day == CD)
                {
                    AE.Add(eee);
                }
            }
            RE = new List<NPCEventToSave>();
            foreach (NPCEventToSave eee in reusableNPCEvents)
            {
                if (eee.ETS.day == 0 || eee.ETS.day == CD)
                {
                    RE.Add(eee);
                }
            }
            DE = new List<int>();
            foreach (int dne in doneEvents)
            {
                DE.Add(dne);
            }
            SETS = new List<PersoneEventWithoutGameObject>();
            foreach (PersoneEventWithoutGameObject SPE in specialEventsToSave)
            {
                SETS.Add(SPE);
            }
            G = new Dictionary<string, int>();
            foreach (KeyValuePair<string, int> _event in Goals)
            {
                G.Add(_event.Key, _event.Value);
            }
            T = new Dictionary<string, int>();
            foreach (KeyValuePair<string, int> _event in Tickets)
            {
                T.Add(_event.Key, _event.Value);
            }
            E = new Dictionary<Notebook.Tabs, List<Notebook.Entry>>();
            foreach (KeyValuePair<Notebook.Tabs, List<Notebook.Entry>> _event in entries)
            {
                E.Add(_event.Key, new List<Notebook.Entry>());
                foreach (Notebook.Entry entr in _event.Value)
                {
                    E[_event.Key].Add(entr);
                }
            }
            SL = new Dictionary<int, parkedCar>();
            foreach (KeyValuePair<int, parkedCar> _slot in slots)
            {
                SL.Add(_slot.Key, _slot.Value);
            }
            ATS = new Dictionary<int, ActorToSaveStructWithoutGameObject>();
            foreach (KeyValuePair<int, ActorToSaveStructWithoutGameObject> _slot in actorsToSave)
            {
                ATS.Add(_slot.Key, _slot.Value);
            }
            IMSTS = new InteriorManagerStructToSave(true);
            SEC = SaveSpecificEventCars();
            // A default WantedNPCToSave stands for no active wanted NPC.
            if (WantedNPC.IsActive)
            {
                Wanted = new WantedNPCToSave(WantedNPC.IsActive, WantedNPC.IsReported, GetEventToSave(WantedNPC.Instance.attachedEvent), WantedNPC.Instance.SD, WantedNPC.Instance.IN, WantedNPC.Instance.gameObject.transform.position, WantedNPC.Instance.WantedState);
            }
            else { Wanted = new WantedNPCToSave(); }
        }
    }
    /// <summary>
    /// Contents of ProfileInfo.json. LastSaveTime drives the sync direction in CompareProfiles;
    /// GameOver is changed through SwitchGameOver.
    /// </summary>
    public struct ProfileInfoStruct
    {
        public bool GameOver;
        public DateTime LastSaveTime;
        public ProfileInfoStruct(bool GO, DateTime LST)
        {
            GameOver = GO;
            LastSaveTime = LST;
        }
    }
    static bool SaveToLoad = true;
    /// <summary>
    /// Must be assigned before SaveGameOnDemand, which reads its ActiveEventsToSave and reusable
    /// lists.
    /// </summary>
    public static StoryManager SM;
    public static bool tryToLoad = false;
    static Vector3 playerTransformPosition;
    /// <summary>
    /// Events captured by SaveGameOnDemand or restored by LoadGameOnDemand; both lists hold only
    /// events of day 0 or the current day.
    /// </summary>
    static List<NPCEventToSave> activeNPCEvents = new List<NPCEventToSave>();
    static List<NPCEventToSave> reusableNPCEvents = new List<NPCEventToSave>();
    public static List<int> doneEvents = new List<int>();
    public static List<PersonEvent> specialEvents = new List<PersonEvent>();
    static List<PersoneEventWithoutGameObject> specialEventsToSave = new List<PersoneEventWithoutGameObject>();
    static float gameTime;
    static float elapsedTime;
    /// <summary>
    /// Overwritten from Globals.CurrentDay on every save and used in the autosave file name.
    /// </summary>
    static int currentDay = 2;
    static Dictionary<string, int> Goals = new Dictionary<string, int>();
    static Dictionary<string, int> Tickets = new Dictionary<string, int>();
    static int ticketsRequired = 0;
    static int ticketsIssued = 0;
    static int unseenCount = 0;
    static Globals.SavedData StandardDataToSave = new Globals.SavedData();
    static Stats stats;
    static Dictionary<int, parkedCar> slots = new Dictionary<int, parkedCar>();
    /// <summary>
    /// Live actors keyed by actorIndex, filled by AddActor and purged of destroyed objects by
    /// SaveActors.
    /// </summary>
    static Dictionary<int, ActorToSaveStruct> actors = new Dictionary<int, ActorToSaveStruct>();
    /// <summary>
    /// Serializable copies built from actors by SaveActors; StructToSave copies them into ATS.
    /// </summary>
    static Dictionary<int, ActorToSaveStructWithoutGameObject> actorsToSave = new Dictionary<int, ActorToSaveStructWithoutGameObject>();

    /// <summary>
    /// Next actor index to try. AddActor advances it; LoadActors sets it to the saved value plus
    /// 100.
    /// </summary>
    public static int actorIndex = 1;
    /// <summary>
    /// In-memory snapshots from SaveDataToRAM; SaveGameFromDumpScene writes only the newest and
    /// empties the list.
    /// </summary>
    static List<StructToSave> sceneDump;
    public static StructToSave DataToSave;
    /// <summary>
    /// Events that already triggered a forced save, by number and time; ForceSave uses it to fire
    /// once per event, and ClearAutoSaveData empties it.
    /// </summary>
    static List<NameTime> eventsForcedSave = new List<NameTime>();
    public static bool eventPausedTime = false;
    /// <summary>
    /// On load both block flags are restored from the single saved value SB, which holds
    /// blockSaveInfo.
    /// </summary>
    public static bool blockSaves = false;
    public static bool blockSaveInfo = false;
    public static bool intercomIsOn = false;
    public static List<Story.Event> timerEvents = new List<Story.Event>();
    public static List<TimerNPC> timerNPCs = new List<TimerNPC>();
    static List<EventToSave> timerEventsToLoad;
    static List<int> timerTimesToLoad;
    static List<CarSlot> SpecificEventCars = new List<CarSlot>();
    public static bool isThereFireToSave = false;
    public static Fire WholeFire;
    /// <summary>
    /// File name of the descriptions index inside Profiles.
    /// </summary>
    public static readonly string gameSavesDescriptionsFileName = "BeatCopMainSave.json";

    /// <summary>
    /// These paths are computed once, when the class is first used.
    /// </summary>
    public static readonly string profileFolderPath = (Application.persistentDataPath + Path.DirectorySeparatorChar + "Profiles");
    public static readonly string Slot1FolderPath = (Application.persistentDataPath + Path.DirectorySeparatorChar + "Profiles" + Path.DirectorySeparatorChar + "SLOT1");
    /// <summary>
    /// Folder names embed SAVE_GAME_VERSION as two digits, giving BeatCopSaves18 and
    /// BeatCopInDaySaves18; GetSaveFolder and LoadGameSaveResult match those literal names, so they
    /// must change together with the constant.
    /// </summary>
    public static readonly string BeatCopSavesPath = (Application.persistentDataPath + Path.DirectorySeparatorChar + "Profiles" + Path.DirectorySeparatorChar + "SLOT1" + Path.DirectorySeparatorChar + string.Format("BeatCopSaves{0:D2}", SAVE_GAME_VERSION));
    public static readonly string BeatCopInDaySavesPath = (Application.persistentDataPath + Path.DirectorySeparatorChar + "Profiles" + Path.DirectorySeparatorChar + "SLOT1" + Path.DirectorySeparatorChar + string.Format("BeatCopInDaySaves{0:D2}", SAVE_GAME_VERSION));
    /// <summary>
    /// Every ProfileInfo read and write in this class uses this SLOT1 path.
    /// </summary>
    public static readonly string ProfileInfoFilePath = (Application.persistentDataPath + Path.DirectorySeparatorChar + "Profiles" + Path.DirectorySeparatorChar + "SLOT1" + Path.DirectorySeparatorChar + "ProfileInfo.json");
    public static ProfileInfoStruct profileStruct;
    /// <summary>
    /// Starts with empty lists for the three notebook tabs; SaveGoals clears and refills it from
    /// Notebook.entries.
    /// </summary>
    static Dictionary<Notebook.Tabs, List<Notebook.Entry>> entries = new Dictionary<Notebook.Tabs, List<Notebook.Entry>>() { { Notebook.Tabs.APB, new List<Notebook.Entry>() }, { Notebook.Tabs.Notes, new List<Notebook.Entry>() }, { Notebook.Tabs.Story, new List<Notebook.Entry>() } };

    /// <summary>
    /// As a const it is usable in the static path initializers above even though it is declared
    /// after them.
    /// </summary>
    private const int SAVE_GAME_VERSION = 18;

    enum SaveType { Profile, DaySave, InDaySave }

    /// <summary>
    /// Event types ForceSave may save ahead of.
    /// </summary>
    static List<Story.EventTypes> eventsForcingSave = new List<Story.EventTypes> { Story.EventTypes.Shoplifter, Story.EventTypes.Robbery, Story.EventTypes.CarThief, Story.EventTypes.RadioThief, Story.EventTypes.Tagger, Story.EventTypes.Fire };
    #region Save
    /// <summary>
    /// Captures the running game and writes it. Order matters: events, player position and the
    /// Save* helpers fill the static fields first, then StructToSave's constructor reads them into
    /// DataToSave. A full save stamps ProfileInfo, writes the autosave file, or path relative to
    /// persistentDataPath, and syncs the cloud; otherwise the snapshot is only added to sceneDump.
    /// </summary>
    public static void SaveGameOnDemand(string path = "", bool fullSave = true)
    {
        if (fullSave == true)
        {
            Menus.Instance.StartCoroutine(SavingText());
        }
        SaveToLoad = true;
        Debug.Log(Globals.CurrentDay + " " + Game.CurrentGameTime());
        activeNPCEvents.Clear();
        reusableNPCEvents.Clear();
        currentDay = Globals.CurrentDay;
        gameTime = Game.Instance.GameTimeToSave;
        elapsedTime = Game.Instance.ElapsedTimeToSave;
        foreach (Story.Event eee in SM.ActiveEventsToSave)
        {
            // Events whose StoryNPC has dontSave set are skipped; each active event is expected to
            // carry a StoryNPC component.
            if (eee.component.GetComponent<StoryNPC>().dontSave == false)
            {
                if (eee.day == 0 || eee.day == currentDay)
                {
                    activeNPCEvents.Add(new NPCEventToSave(GetEventToSave(eee), GetStoryNPCToSave(eee.component.GetComponent<StoryNPC>()), GetBehaviourTreeToSave(eee.component.GetComponent<StoryNPC>().tree)));
                }
            }
        }
        foreach (GameObject eee in SM.reusable)
        {
            if (eee.GetComponent<StoryNPC>().dontSave == false)
            {
                reusableNPCEvents.Add(new NPCEventToSave(GetEventToSave(eee.GetComponent<StoryNPC>().AttachedEvent), GetStoryNPCToSave(eee.GetComponent<StoryNPC>()), GetBehaviourTreeToSave(eee.GetComponent<StoryNPC>().tree)));
            }
        }
        playerTransformPosition = Game.PlayerTransform.position;
        SaveGoals();
        SaveTickets();
        SaveParking();
        SaveActors();
        BasicSaveFromBeatCop();
        SaveSpecialEvent();
        DataToSave = new StructToSave(true);
        if (fullSave)
        {
            // ProfileInfo is stamped before the file is written, so the ProfileInfo upload made
            // inside SaveDataToFile carries the new time.
            WriteToProfileInfo(profileStruct.GameOver, DateTime.Now);
            SaveDataToFile(path);
        }
        else
        {
            SaveDataToRAM();
        }
    }
    /// <summary>
    /// Animates the saving label for about 1.2 s: time counts elapsed tenths of a second, the loop
    /// ends when it reaches 12, and time % 4 picks the number of dots. At 0.25 s, for example, time
    /// is 2 and two dots show. Leaving the Game state hides the label at once.
    /// </summary>
    static IEnumerator SavingText()
    {
        Menus.SavingText.gameObject.SetActive(true);
        int time = 0;
        float fTime = 0;
        while (time < 12)
        {
            if (Game.Instance.CurrentState != GameState.Game)
            {
                Menus.SavingText.gameObject.SetActive(false);
                yield break;
            }
            fTime += Time.deltaTime;
            time = (int)(fTime * 10);
            switch (time % 4)
            {
                case 0:
                    Menus.SavingText.text = Strings.GetString("SAVING_ID");
                    break;
                case 1:
                    Menus.SavingText.text = Strings.GetString("SAVING_ID") + " .";
                    break;
                case 2:
                    Menus.SavingText.text = Strings.GetString("SAVING_ID") + " . .";
                    break;
                case 3:
                    Menus.SavingText.text = Strings.GetString("SAVING_ID") + " . . .";
                    break;
            }
            yield return null;
        }
        Menus.SavingText.gameObject.SetActive(false);
        yield break;
    }

    /// <summary>
    /// Restores a saved in-day game. Per-session lists are cleared, the file is read into
    /// DataToSave, and its values are pushed into Globals, Game, Notebook and the UI, with time
    /// left paused. Actors, interiors, special events and timers are not restored here; LoadActors,
    /// LoadInteriors, LoadSpecialEvent and the GetTimer methods read them from DataToSave.
    /// </summary>
    public static void LoadGameOnDemand(string path)
    {
        ClearAutoSaveData();
        eventPausedTime = DataToSave.timeWasPaused;
        actorsToSave.Clear();
        actors.Clear();
        doneEvents.Clear();
        // If the in-day save folder is missing, nothing is read and DataToSave keeps its previous
        // contents.
        LoadDataFromFile(path);
        tryToLoad = true;
        blockSaves = DataToSave.SB;
        blockSaveInfo = DataToSave.SB;
        GarbageManager.IsActive = DataToSave.isGarbageManagerActive;
        Belt.Instance.isTicketVisible = DataToSave.isTicketActive;
        Belt.Instance.isReportCarBtnEnabled = DataToSave.isCarReportBtnEnabled;
        ParkingSlotMenu.buttons = DataToSave.ParkingSlotMenubuttons;
        Game.Instance.PauseTime(true);
        eventPausedTime = false;
        timerEventsToLoad = DataToSave.TE;
        timerTimesToLoad = DataToSave.TT;
        if (DataToSave.DE != null)
        {
            foreach (int eee in DataToSave.DE)
            {
                doneEvents.Add(eee);
            }
        }
        // The day filter is applied again against the saved day CD.
        foreach (NPCEventToSave eee in DataToSave.AE)
        {
            if (eee.ETS.day == 0 || eee.ETS.day == DataToSave.CD)
            {
                activeNPCEvents.Add(eee);
            }
        }
        foreach (NPCEventToSave eee in DataToSave.RE)
        {
            if (eee.ETS.day == 0 || eee.ETS.day == DataToSave.CD)
            {
                reusableNPCEvents.Add(eee);
            }
        }
        Globals.CurrentDay = DataToSave.CD;
        Game.Instance.GameTimeToSave = DataToSave.GT;
        Game.Instance.ElapsedTimeToSave = DataToSave.ET;
        Game.Instance.lastTimeSave = DataToSave.lST;
        LoadTickets();
        LoadGoals();
        // The game scene is loaded only when not coming from the main menu; the state is set to
        // Game in both cases.
        if (Game.Instance.CurrentState != GameState.MainMenu)
        {
            SceneManager.LoadScene("game");
        }
        Game.Instance.CurrentState = GameState.Game;
        BasicLoadFromBeatCop();
        // Clearing empties the old dictionary, which any other holder of that reference also sees,
        // before Globals.Active is pointed at the loaded one.
        Globals.Active.Clear();
        Globals.Active = DataToSave.GA;
    }
    /// <summary>
    /// Merges saved tickets into Globals.Tickets: saved keys overwrite or add, and keys absent from
    /// the save keep their current values.
    /// </summary>
    static void LoadTickets()
    {
        foreach (KeyValuePair<string, int> _event in DataToSave.T)
        {
            if (Globals.Tickets.ContainsKey(_event.Key) == false)
            {
                Globals.Tickets.Add(_event.Key, _event.Value);
            }
            else
            {
                Globals.Tickets[_event.Key] = _event.Value;
            }
        }
    }
    /// <summary>
    /// Same merge for goals, then restores the counters and rebuilds the notebook: entries are
    /// cleared, Notes.LoadNotes runs, and the saved tabs are added after it.
    /// </summary>
    static void LoadGoals()
    {
        foreach (KeyValuePair<string, int> _event in DataToSave.G)
        {
            if (Globals.Goals.ContainsKey(_event.Key) == false)
            {
                Globals.Goals.Add(_event.Key, _event.Value);
            }
            else
            {
                Globals.Goals[_event.Key] = _event.Value;
            }
        }
        Globals.TicketsIssued = DataToSave.TI;
        Globals.TicketsRequired = DataToSave.TR;
        Notebook.unseenCount = DataToSave.UC;
        Notebook.entries.Clear();
        Notes.LoadNotes();
        foreach (KeyValuePair<Notebook.Tabs, List<Notebook.Entry>> _event in DataToSave.E)
        {
            Notebook.entries.Add(_event.Key, new List<Notebook.Entry>());
            foreach (Notebook.Entry entr in _event.Value)
            {
                Notebook.entries[_event.Key].Add(entr);
            }
        }
    }
    /// <summary>
    /// Merges Globals.Tickets into the static Tickets copy; the copy is not cleared here, so keys
    /// no longer in Globals stay from earlier saves.
    /// </summary>
    static void SaveTickets()
    {
        foreach (KeyValuePair<string, int> _event in Globals.Tickets)
        {
            if (Tickets.ContainsKey(_event.Key) == false)
            {
                Tickets.Add(_event.Key, _event.Value);
            }
            else
            {
                Tickets[_event.Key] = _event.Value;
            }
        }
    }
    /// <summary>
    /// Same merge for goals, plus the counters and a fresh copy of every notebook tab list.
    /// </summary>
    static void SaveGoals()
    {
        foreach (KeyValuePair<string, int> _event in Globals.Goals)
        {
            if (Goals.ContainsKey(_event.Key) == false)
            {
                Goals.Add(_event.Key, _event.Value);
            }
            else
            {
                Goals[_event.Key] = _event.Value;
            }
        }
        ticketsRequired = Globals.TicketsRequired;
        ticketsIssued = Globals.TicketsIssued;
        unseenCount = Notebook.unseenCount;
        entries.Clear();
        foreach (KeyValuePair<Notebook.Tabs, List<Notebook.Entry>> _event in Notebook.entries)
        {
            entries.Add(_event.Key, new List<Notebook.Entry>());
            foreach (Notebook.Entry entr in _event.Value)
            {
                entries[_event.Key].Add(entr);
            }
        }
    }
    /// <summary>
    /// Records every parking slot by key. A car is recorded only when the slot is full, both car
    /// objects exist and the sprite is not car1; otherwise a NO_CAR entry keeps just the slot's
    /// ticket-forcing and reservation flags. The last argument tells whether the car is among those
    /// already ticketed.
    /// </summary>
    static void SaveParking()
    {
        foreach (KeyValuePair<int, ParkingSlot> _slot in TrafficManager.Instance.slots)
        {
            if (slots.ContainsKey(_slot.Key))
            {
                if (_slot.Value.IsFull && _slot.Value.parkedCar != null && _slot.Value.trafficCar != null && _slot.Value.parkedCar.info.sprite != "car1")
                {
                    slots[_slot.Key] = new parkedCar(_slot.Value.parkedCar.dbEntry, _slot.Value.parkedCar.info.parkTime, _slot.Value.parkedCar.info, _slot.Value.forceTicketsActivation, _slot.Value.isReservedForEventCars, _slot.Value.parkedCar.isSearched, _slot.Value.trafficCar != null ? _slot.Value.trafficCar.isSpecificParkingCar : false, TrafficManager.Instance.CarsWithTicket.ContainsValue(_slot.Value.parkedCar.gameObject));
                }
                else
                {
                    slots[_slot.Key] = new parkedCar("NO_CAR", 0, null, _slot.Value.forceTicketsActivation, _slot.Value.isReservedForEventCars, false, false, false);
                }
            }
            else
            {
                if (_slot.Value.IsFull && _slot.Value.parkedCar != null && _slot.Value.trafficCar != null && _slot.Value.parkedCar.info.sprite != "car1")
                {
                    if (_slot.Value.parkedCar != null && _slot.Value.trafficCar != null)
                    {
                        slots.Add(_slot.Key, new parkedCar(_slot.Value.parkedCar.dbEntry, _slot.Value.parkedCar.info.parkTime, _slot.Value.parkedCar.info, _slot.Value.forceTicketsActivation, _slot.Value.isReservedForEventCars, _slot.Value.parkedCar.isSearched, _slot.Value.trafficCar != null ? _slot.Value.trafficCar.isSpecificParkingCar : false, TrafficManager.Instance.CarsWithTicket.ContainsValue(_slot.Value.parkedCar.gameObject)));
                    }
                }
                else
                {
                    slots.Add(_slot.Key, new parkedCar("NO_CAR", 0, null, _slot.Value.forceTicketsActivation, _slot.Value.isReservedForEventCars, false, false, false));
                }
            }
        }
    }
    /// <summary>
    /// Restarts saved Preacher and Find events, but only those whose number is in doneEvents and
    /// below 1000, so it must run after LoadGameOnDemand has refilled doneEvents.
    /// </summary>
    public static void LoadSpecialEvent()
    {
        specialEvents.Clear();
        foreach (PersoneEventWithoutGameObject SE in DataToSave.SETS)
        {
            if (SE._event.type == Story.EventTypes.Preacher)
            {
                if (doneEvents.Contains(SE._event.no) && SE._event.no < 1000)
                {
                    GameObject preacher = Game.Instance.storyManager.StartPreacherEvent(GetStoryEvent(SE._event));
                    preacher.GetComponent<Actor>().actorIndex = actorIndex;
                    preacher.transform.position = SE.actor.position;
                }
            }
            else if (SE._event.type == Story.EventTypes.Find)
            {
                if (doneEvents.Contains(SE._event.no) && SE._event.no < 1000)
                {
                    Game.Instance.storyManager.StartFindEvent(GetStoryEvent(SE._event));
                }
            }
        }
    }
    /// <summary>
    /// Preacher events keep their actor's transform, definition and role data; Find events keep
    /// only the event, with an empty actor.
    /// </summary>
    static void SaveSpecialEvent()
    {
        specialEventsToSave.Clear();
        foreach (PersonEvent SE in specialEvents)
        {
            if (SE._event.type == Story.EventTypes.Preacher)
            {
                PassingNPCToSave PNTS = Fun_PassingNPCToSave(SE.actor.wholeObject);
                SpectatorNPCToSave SNTS = Fun_SpectatorNPCToSave(SE.actor.wholeObject);
                DriverNPCToSave DNTS = Fun_DriverNPCToSave(SE.actor.wholeObject);
                specialEventsToSave.Add(new PersoneEventWithoutGameObject(new ActorToSaveStructWithoutGameObject(SE.actor.wholeObject.transform, SE.actor.actorDefinition, actorIndex, PNTS, SNTS, DNTS), SE._event));
            }
            else if (SE._event.type == Story.EventTypes.Find)
            {
                specialEventsToSave.Add(new PersoneEventWithoutGameObject(new ActorToSaveStructWithoutGameObject(), SE._event));
            }
        }
    }
    /// <summary>
    /// Respawns saved non-story actors. actorIndex becomes the saved AI plus 100, so 57 gives 157,
    /// and each spawned actor is given the current actorIndex before its position and role data are
    /// applied.
    /// </summary>
    public static void LoadActors()
    {
        actorIndex = DataToSave.AI + 100;
        foreach (KeyValuePair<int, ActorToSaveStructWithoutGameObject> _actor in DataToSave.ATS)
        {
            GameObject GO = Game.Instance.people.GetPerson(_actor.Value.actorDefinition, false);
            GO.GetComponent<Actor>().actorIndex = actorIndex;
            GO.transform.position = _actor.Value.position;
            Fun_PassingNPCToLoad(GO, _actor.Value.pNTS);
            Fun_SpecatorNPCToLoad(GO, _actor.Value.sNTS);
            Fun_DriverNPCToLoad(GO, _actor.Value.dNTS);
        }
    }
    /// <summary>
    /// Role data is applied only when the save marks it used; Fun_PassingNPCToSave leaves it unused
    /// for objects without PassingNPC. Spawn and despawn transforms are found by comparing saved
    /// positions with pool points, where Unity's Vector3 == accepts very close positions as equal.
    /// </summary>
    static void Fun_PassingNPCToLoad(GameObject GO, PassingNPCToSave PNTS)
    {
        if (PNTS.isUsed)
        {
            if (GO.GetComponent<PassingNPC>())
            {
                PassingNPC passNPC = GO.GetComponent<PassingNPC>();
                foreach (KeyValuePair<string, GameObject> GivenSpawnPoints in SpawnPointsPool.randomPointsForSave())
                {
                    if (GivenSpawnPoints.Value.gameObject.transform.position == PNTS.spawnPos)
                    {
                        passNPC.spawn = GivenSpawnPoints.Value.gameObject.transform;
                        break;
                    }
                }
                foreach (KeyValuePair<string, GameObject> GivenSpawnPoints in SpawnPointsPool.randomPointsForSave())
                {
                    if (GivenSpawnPoints.Value.gameObject.transform.position == PNTS.despawnPos)
                    {
                        passNPC.despawn = GivenSpawnPoints.Value.gameObject.transform;
                        break;
                    }
                }
                passNPC.isSimplePasserby = PNTS.isSimplePasserby;
                passNPC.isPanicked = PNTS.isPanicked;
                // Without a matching despawn point the passer-by is not moved.
                if (passNPC.despawn != null)
                {
                    Game.Instance.crowdGenerator.MoveLoadedPasserby(GO, PNTS.despawnPos, PNTS.isSimplePasserby);
                }
            }
        }
    }
    /// <summary>
    /// Same position lookup for spawn, despawn and destination; Init runs after all three are set.
    /// </summary>
    static void Fun_SpecatorNPCToLoad(GameObject GO, SpectatorNPCToSave SNTS)
    {
        if (GO.GetComponent<SpectatorNPC>())
        {
            SpectatorNPC specNPC = GO.GetComponent<SpectatorNPC>();
            foreach (KeyValuePair<string, GameObject> givenSpawnPoints in SpawnPointsPool.randomPointsForSave())
            {
                if (givenSpawnPoints.Value.gameObject.transform.position == SNTS.spawnPos)
                {
                    specNPC.spawn = givenSpawnPoints.Value.gameObject.transform;
                    break;
                }
            }
            foreach (KeyValuePair<string, GameObject> givenSpawnPoints in SpawnPointsPool.randomPointsForSave())
            {
                if (givenSpawnPoints.Value.gameObject.transform.position == SNTS.despawnPos)
                {
                    specNPC.despawn = givenSpawnPoints.Value.gameObject.transform;
                    break;
                }
            }
            foreach (KeyValuePair<string, GameObject> givenSpawnPoints in SpawnPointsPool.randomPointsForSave())
            {
                if (givenSpawnPoints.Value.gameObject.transform.position == SNTS.destinationPos)
                {
                    specNPC.destination = givenSpawnPoints.Value.gameObject.transform;
                    break;
                }
            }
            specNPC.onSecondHalf = SNTS.onSecondHalf;
            specNPC.Init();
        }
    }
    /// <summary>
    /// A parking slot of -1, which Fun_DriverNPCToSave writes for drivers without a slot, or an
    /// unknown slot number leaves car and slot unset. A zero destination position is likewise taken
    /// to mean none.
    /// </summary>
    static void Fun_DriverNPCToLoad(GameObject GO, DriverNPCToSave DNTS)
    {
        if (GO.GetComponent<DriverNPC>())
        {
            DriverNPC driverNPC = GO.GetComponent<DriverNPC>();
            if (DNTS.parkingSlot != -1 && TrafficManager.Instance.slots.ContainsKey(DNTS.parkingSlot))
            {
                driverNPC.currentCar = TrafficManager.Instance.slots[DNTS.parkingSlot].parkedCar;
                driverNPC.slot = TrafficManager.Instance.slots[DNTS.parkingSlot];
            }
            driverNPC.exitImmediately = DNTS.exitImmediately;
            if (DNTS.currentDestinationPos != Vector3.zero)
            {
                foreach (KeyValuePair<string, GameObject> givenSpawnPoints in SpawnPointsPool.randomPointsForSave())
                {
                    if (givenSpawnPoints.Value.gameObject.transform.position == DNTS.currentDestinationPos)
                    {
                        driverNPC.currentDestination = givenSpawnPoints.Value.gameObject.transform;
                        break;
                    }
                }
            }
            driverNPC.ForceInitialState(driverNPC.CurrentState,DNTS.IsDriverScriptEnabled);
        }
    }
    /// <summary>
    /// Rebuilds actorsToSave from the live registry. Destroyed objects compare equal to null in
    /// Unity and are removed first, in a separate pass because a Dictionary cannot be changed while
    /// it is enumerated. Actors with a StoryNPC are left out, since story NPCs are saved with their
    /// events.
    /// </summary>
    static void SaveActors()
    {
        actorsToSave.Clear();
        List<int> toDel = new List<int>();
        foreach (KeyValuePair<int, ActorToSaveStruct> _actor in actors)
        {
            if (_actor.Value.wholeObject == null)
            {
                toDel.Add(_actor.Key);
            }
        }
        foreach (var item in toDel)
        {
            actors.Remove(item);
        }
        toDel.Clear();
        foreach (KeyValuePair<int, ActorToSaveStruct> _actor in actors)
        {
            if (_actor.Value.wholeObject.GetComponent<StoryNPC>() == null)
            {
                PassingNPCToSave PNTS = Fun_PassingNPCToSave(_actor.Value.wholeObject);
                SpectatorNPCToSave SNTS = Fun_SpectatorNPCToSave(_actor.Value.wholeObject);
                DriverNPCToSave DNTS = Fun_DriverNPCToSave(_actor.Value.wholeObject);
                actorsToSave.Add(_actor.Value.actorIndex, new ActorToSaveStructWithoutGameObject(_actor.Value.objectTransform, _actor.Value.actorDefinition, _actor.Value.actorIndex, PNTS, SNTS, DNTS));
            }
        }
    }
    /// <summary>
    /// Missing spawn or despawn transforms are saved as Vector3.zero.
    /// </summary>
    static PassingNPCToSave Fun_PassingNPCToSave(GameObject GO)
    {
        PassingNPCToSave PNTS = new PassingNPCToSave(false);
        if (GO.GetComponent<PassingNPC>())
        {
            PassingNPC passNPC = GO.GetComponent<PassingNPC>();
            PNTS = new PassingNPCToSave(passNPC.spawn == null ? Vector3.zero : passNPC.spawn.position, passNPC.despawn == null ? Vector3.zero : passNPC.despawn.position, passNPC.isSimplePasserby, passNPC.isPanicked);
        }
        return PNTS;
    }
    static SpectatorNPCToSave Fun_SpectatorNPCToSave(GameObject GO)
    {
        SpectatorNPCToSave SNTS = new SpectatorNPCToSave();
        if (GO.GetComponent<SpectatorNPC>())
        {
            SpectatorNPC specNPC = GO.GetComponent<SpectatorNPC>();
            SNTS = new SpectatorNPCToSave(specNPC.spawn == null ? Vector3.zero : specNPC.spawn.position, specNPC.despawn == null ? Vector3.zero : specNPC.despawn.position, specNPC.destination == null ? Vector3.zero : specNPC.destination.position, specNPC.onSecondHalf);
        }
        return SNTS;
    }
    /// <summary>
    /// A driver without car, slot or destination is saved as NO_CAR, slot -1 and Vector3.zero.
    /// </summary>
    static DriverNPCToSave Fun_DriverNPCToSave(GameObject GO)
    {
        DriverNPCToSave DNTS = new DriverNPCToSave();
        if (GO.GetComponent<DriverNPC>())
        {
            DriverNPC driverNPC = GO.GetComponent<DriverNPC>();
            DNTS = new DriverNPCToSave(driverNPC.currentCar == null ? "NO_CAR" : driverNPC.currentCar.name, driverNPC.slot == null ? -1 : driverNPC.slot.number, driverNPC.exitImmediately, driverNPC.currentDestination == null ? Vector3.zero : driverNPC.currentDestination.position, driverNPC.CurrentState,driverNPC.enabled);
        }
        return DNTS;
    }
    /// <summary>
    /// Stores an actor under the first free index at or above actorIndex, then moves past it.
    /// Example: actorIndex 5 with 5 and 6 taken stores at 7 and leaves actorIndex at 8.
    /// </summary>
    public static void AddActor(ActorToSaveStruct ATSS)
    {
        while (actors.ContainsKey(actorIndex))
        {
            actorIndex++;
        }
        actors.Add(actorIndex, ATSS);
        actorIndex++;
    }
    /// <summary>
    /// Index 0 and unknown indices are ignored.
    /// </summary>
    public static void RemoveActor(int actorIndex, string debugString = "[NO_DEBUG_STRING]")
    {
        if (actorIndex != 0)
        {
            if (ContainsActor(actorIndex))
            {
                actors.Remove(actorIndex);
            }
        }
    }
    static bool ContainsActor(int actorIndex)
    {
        if (actors.ContainsKey(actorIndex))
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Copies the Globals variable and flag tables into fresh dictionaries on each save, so keys
    /// removed from Globals do not linger; Globals.Daily is stored under Volatile.
    /// </summary>
    static void BasicSaveFromBeatCop()
    {
        StandardDataToSave.GameVariables = new Dictionary<string, int>();
        StandardDataToSave.GlobalVariables = new Dictionary<string, int>();
        StandardDataToSave.LocalVariables = new Dictionary<string, int>();
        StandardDataToSave.Flags = new Dictionary<string, bool>();
        StandardDataToSave.Volatile = new Dictionary<string, bool>();
        foreach (KeyValuePair<string, int> pair in Globals.GameVariables)
        {
            StandardDataToSave.GameVariables.Add(pair.Key, pair.Value);
        }
        foreach (KeyValuePair<string, int> pair in Globals.GlobalVariables)
        {
            StandardDataToSave.GlobalVariables.Add(pair.Key, pair.Value);
        }
        foreach (KeyValuePair<string, int> pair in Globals.LocalVariables)
        {
            StandardDataToSave.LocalVariables.Add(pair.Key, pair.Value);
        }
        foreach (KeyValuePair<string, bool> pair in Globals.Flags)
        {
            StandardDataToSave.Flags.Add(pair.Key, pair.Value);
        }
        foreach (KeyValuePair<string, bool> pair in Globals.Daily)
        {
            StandardDataToSave.Volatile.Add(pair.Key, pair.Value);
        }
    }
    /// <summary>
    /// Inverse of BasicSaveFromBeatCop: each Globals table is cleared and refilled from the loaded
    /// snapshot.
    /// </summary>
    static void BasicLoadFromBeatCop()
    {
        Globals.GameVariables.Clear();
        Globals.GlobalVariables.Clear();
        Globals.LocalVariables.Clear();
        Globals.Flags.Clear();
        Globals.Daily.Clear();
        foreach (KeyValuePair<string, int> pair in DataToSave.SDTS.GameVariables)
        {
            Globals.GameVariables.Add(pair.Key, pair.Value);
        }
        foreach (KeyValuePair<string, int> pair in DataToSave.SDTS.GlobalVariables)
        {
            Globals.GlobalVariables.Add(pair.Key, pair.Value);
        }
        foreach (KeyValuePair<string, int> pair in DataToSave.SDTS.LocalVariables)
        {
            Globals.LocalVariables.Add(pair.Key, pair.Value);
        }
        foreach (KeyValuePair<string, bool> pair in DataToSave.SDTS.Flags)
        {
            Globals.Flags.Add(pair.Key, pair.Value);
        }
        foreach (KeyValuePair<string, bool> pair in DataToSave.SDTS.Volatile)
        {
            Globals.Daily.Add(pair.Key, pair.Value);
        }
    }
    /// <summary>
    /// Appends the current snapshot; the loop only logs once per stored snapshot.
    /// </summary>
    static void SaveDataToRAM()
    {
        if (sceneDump == null)
        {
            sceneDump = new List<StructToSave>();
        }
        sceneDump.Add(DataToSave);
        foreach (StructToSave eee in sceneDump)
        {
            Debug.Log("nextSave");
        }
    }
    /// <summary>
    /// Writes the newest RAM snapshot as a full save. Requires at least one SaveDataToRAM since the
    /// last call, since it indexes the last element.
    /// </summary>
    public static void SaveGameFromDumpScene()
    {
        DataToSave = sceneDump[sceneDump.Count - 1];
        sceneDump.Clear();
        WriteToProfileInfo(profileStruct.GameOver, DateTime.Now);
        SaveDataToFile();
    }
    /// <summary>
    /// Records the game-over flag in ProfileInfo; when it is set, the latest autosave is removed
    /// from the cloud first and from disk after, because the cloud delete needs the file to exist.
    /// </summary>
    public static void SwitchGameOver(bool value)
    {
        profileStruct.GameOver = value;
        WriteToProfileInfo(profileStruct.GameOver, DateTime.Now);
        if (value == true && GetLastAutoSave("NO") != null)
        {
            updateSaveAndProfileInfoOnCloud(InGameSaveManager.CloudChangeMode.Delete, GetLastAutoSave("NO"));
            FileInfo lastAutoSave = GetLastAutoSave("NO");
            if (lastAutoSave != null)
            {
                File.Delete(lastAutoSave.FullName);
            }
        }
    }
    /// <summary>
    /// Default name: BeatCopInDaySave, the day as two digits, an underscore, the game time padded
    /// with one zero below 1000, and .json; day 3 at time 905 gives BeatCopInDaySave03_0905.json.
    /// RemoveUnneededSaves and GetLastAutoSave read day and time back from fixed positions in this
    /// name. A given path is taken relative to persistentDataPath and its folder is not created.
    /// </summary>
    private static void SaveDataToFile(string paths = "")
    {
        string path = string.Empty;
        if (paths == string.Empty)
        {
            string directory = BeatCopInDaySavesPath;
            string filename = ("BeatCopInDaySave" + String.Format("{0:D2}_", currentDay) + (Game.CurrentGameTime() < 1000 ? "0" + Game.CurrentGameTime().ToString() : Game.CurrentGameTime().ToString()) + ".json");
            path = (directory + Path.DirectorySeparatorChar + filename);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }
        else
        {
            path = Application.persistentDataPath + Path.DirectorySeparatorChar + paths;
        }
        // The indented JSON written here is replaced by the zip saved to the same path below, so
        // the file on disk is a zip holding one Save entry.
        using (Stream DataStream = File.Open(path, FileMode.Create))
        {
            string json = JsonConvert.SerializeObject(DataToSave, Formatting.Indented);

            System.Text.Encoding encoding = new System.Text.UTF8Encoding();
            byte[] bytes = encoding.GetBytes(json);
            DataStream.Write(bytes, 0, bytes.Length);
        }

        using (ZipFile zip = new ZipFile())
        {
            zip.ParallelDeflateThreshold = -1;
            zip.AddEntry("Save", JsonConvert.SerializeObject(DataToSave, Formatting.None));
            zip.Save(path);
        }
        // After writing: upload this file and ProfileInfo, then prune autosaves relative to this
        // save's day and time.
        updateSaveAndProfileInfoOnCloud(CloudChangeMode.Add, new FileInfo(path));
        Debug.Log("[InGameSaveManager]SaveDataToFile() Remove Saves");
        RemoveUnneededSaves(String.Format("{0:D2}", currentDay), Game.CurrentGameTime() < 1000 ? "0" + Game.CurrentGameTime().ToString() : Game.CurrentGameTime().ToString());
    }
    /// <summary>
    /// Reads the Save entry of a zipped in-day save into DataToSave. The existence check is on the
    /// default in-day folder, not on the given path.
    /// </summary>
    private static void LoadDataFromFile(string paths)
    {
        string directory = BeatCopInDaySavesPath;
        string path = paths;
        if (Directory.Exists(directory))
        {
            using (ZipFile zip = ZipFile.Read(path))
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (StreamReader sr = new StreamReader(ms))
                    {
                        zip["Save"].Extract(ms);
                        ms.Position = 0;
                        string Opened_Json = (string)sr.ReadToEnd();
                        DataToSave = JsonConvert.DeserializeObject<StructToSave>(Opened_Json);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Prunes autosaves around a new save at day and hour. Each file's day is read from characters
    /// 16 and 17, after BeatCopInDaySave, and its time from the four characters before .json. A
    /// file goes when IsTooOld says so or when it is later than the new save. With 03_1400: 03_0700
    /// goes, 03_0900 stays, 03_1500 goes as later. Cloud deletes run before local deletion, then
    /// ClearSavedGamesUntillDay prunes day saves.
    /// </summary>
    public static void RemoveUnneededSaves(string day, string hour)
    {
        int dayInt = GiveIntFromString(day);
        int hourInt = GiveIntFromString(hour);
        string directory = BeatCopInDaySavesPath;
        DirectoryInfo info = new DirectoryInfo(directory);
        FileInfo[] fileInfo = info.GetFiles();
        List<FileInfo> Remover = new List<FileInfo>();
        foreach (FileInfo PATH in fileInfo)
        {
            int helpDay = GiveIntFromString(PATH.Name.Substring(16, 2));
            int helpHour = GiveIntFromString(PATH.Name.Substring(PATH.Name.Length - 9, 4));
            if (IsTooOld(helpDay, helpHour, dayInt, hourInt))
            {
                Debug.Log("[InGameSaveManager]RemoveUnneededSaves() " + helpDay + ":" + helpHour + " is too old compare to " + dayInt + ":" + hourInt);
                Remover.Add(PATH);
            }
            if (helpDay > dayInt || (helpDay == dayInt && helpHour > hourInt))
            {
                Debug.Log(PATH.Name + " za nowy");
                Remover.Add(PATH);
            }
        }
        bool somethingToRemove = false;
        if (Remover.Count > 0)
        {
            somethingToRemove = true;
        }
        foreach (FileInfo deletedSaves in Remover)
        {
            DeleteSaveOnCloud(CreateSaveDescForSave(deletedSaves));
        }
        while (Remover.Count > 0)
        {
            Remover[Remover.Count - 1].Delete();
            Remover.RemoveAt(Remover.Count - 1);
        }
        ClearSavedGamesUntillDay(dayInt, somethingToRemove);
    }
    /// <summary>
    /// Returns the readable autosave with the highest day, then the highest time, or null if there
    /// is none. Only JSON errors are caught and skip the file; a file that is not a readable zip or
    /// lacks a Save entry throws out of the method. Example: 02_1800 and 03_0900 give 03_0900,
    /// since the day decides first.
    /// </summary>
    public static FileInfo GetLastAutoSave(string p = "NO")
    {
        string directory = p;
        int WhatDay = -1;
        int WhatHour = -1;
        FileInfo returner = null;
        if (directory == "NO")
        {
            directory = BeatCopInDaySavesPath;
        }
        DirectoryInfo info = new DirectoryInfo(directory);
        FileInfo[] fileInfo = info.GetFiles();
        foreach (FileInfo PATH in fileInfo)
        {
            using (ZipFile zip = ZipFile.Read(PATH.FullName))
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (StreamReader sr = new StreamReader(ms))
                    {
                        zip["Save"].Extract(ms);
                        ms.Position = 0;
                        try
                        {
                            string Opened_Json = (string)sr.ReadToEnd();
                            InGameSaveManager.StructToSave mynew = JsonConvert.DeserializeObject<InGameSaveManager.StructToSave>(Opened_Json);
                            Dictionary<string, int> TMPDic = mynew.SDTS.GameVariables;
                        }
                        catch
                        {
                            Debug.LogWarning("[Globals] AutoSaved game could not be loaded");
                            continue;
                        }
                    }
                }
            }
            int helpDay = GiveIntFromString(PATH.Name.Substring(16, 2));
            int helpHour = GiveIntFromString(PATH.Name.Substring(PATH.Name.Length - 9, 4));
            if (helpDay > WhatDay)
            {
                returner = PATH;
                WhatDay = helpDay;
                WhatHour = helpHour;
            }
            else if (helpDay == WhatDay && helpHour > WhatHour)
            {
                returner = PATH;
                WhatHour = helpHour;
            }
        }

        return returner;
    }
    /// <summary>
    /// True when the in-day folder holds any file; GetFiles throws if the folder does not exist.
    /// </summary>
    public static bool AreThereSavesToLoad()
    {
        string directory = BeatCopInDaySavesPath;
        if (directory == null)
        {
            return false;
        }
        DirectoryInfo info = new DirectoryInfo(directory);
        if (info == null)
        {
            return false;
        }
        FileInfo[] fileInfo = info.GetFiles();
        return fileInfo.Length > 0;
    }

    #endregion
    #region Dehydrate/Rehydrate
    /// <summary>
    /// Rebuilds a Story.Event from its saved form field by field; GetEventToSave is the mirror, and
    /// a field added to one must be added to both.
    /// </summary>
    public static Story.Event GetStoryEvent(EventToSave ETS)
    {
        Story.Event NewEvent = new Story.Event();
        NewEvent.type = ETS.type;
        NewEvent.day = ETS.day;
        NewEvent.time = ETS.time;
        NewEvent.name = ETS.name;
        NewEvent.conditionsStart = ETS.conditionsStart;
        NewEvent.conditionsActivate = ETS.conditionsActivate;
        NewEvent.conditionsLeave = ETS.conditionsLeave;
        NewEvent.conditionsFail = ETS.conditionsFail;
        NewEvent.actor = ETS.actor;
        NewEvent.spawns = ETS.spawns;
        NewEvent.goals = ETS.goals;
        NewEvent.despawns = ETS.despawns;
        NewEvent.action = ETS.action;
        NewEvent.marker = ETS.marker;
        NewEvent.conversations = ETS.conversations;
        NewEvent.aux = ETS.aux;
        NewEvent.rewards = ETS.rewards;
        NewEvent.penalties = ETS.penalties;
        NewEvent.done = ETS.done;
        NewEvent.no = ETS.no;
        NewEvent.status = ETS.status;
        return NewEvent;
    }
    public static EventToSave GetEventToSave(Story.Event SE)
    {
        EventToSave NewEvent = new EventToSave();
        NewEvent.type = SE.type;
        NewEvent.day = SE.day;
        NewEvent.time = SE.time;
        NewEvent.name = SE.name;
        NewEvent.conditionsStart = SE.conditionsStart;
        NewEvent.conditionsActivate = SE.conditionsActivate;
        NewEvent.conditionsLeave = SE.conditionsLeave;
        NewEvent.conditionsFail = SE.conditionsFail;
        NewEvent.actor = SE.actor;
        NewEvent.spawns = SE.spawns;
        NewEvent.goals = SE.goals;
        NewEvent.despawns = SE.despawns;
        NewEvent.action = SE.action;
        NewEvent.marker = SE.marker;
        NewEvent.conversations = SE.conversations;
        NewEvent.aux = SE.aux;
        NewEvent.rewards = SE.rewards;
        NewEvent.penalties = SE.penalties;
        NewEvent.done = SE.done;
        NewEvent.no = SE.no;
        NewEvent.status = SE.status;
        return NewEvent;
    }
    /// <summary>
    /// Triggers one save just ahead of events of the listed types with time 905 or later, while the
    /// current game time is within 5 before the event time, inclusive: an event at 1200 fires for
    /// 1195 to 1200. The number-and-time pair is recorded so each event fires once.
    /// </summary>
    public static void ForceSave(Story.Event _event)
    {
        if (_event.time >= 905)
        {
            NameTime nameTime = new NameTime();
            nameTime.no = _event.no;
            nameTime.time = _event.time;
            if (Game.CurrentGameTime() >= _event.time - 5 && eventsForcingSave.Contains(_event.type) && !eventsForcedSave.Contains(nameTime) && Game.CurrentGameTime() <= _event.time)
            {
                // StartCoroutine runs TryToSave up to its first yield before returning, so that
                // part runs with blockSaveInfo already true and blockSaves still false.
                if (_event.type == Story.EventTypes.Robbery)
                {
                    blockSaveInfo = true;
                }
                eventsForcedSave.Add(nameTime);
                Game.Instance.StartCoroutine(Game.Instance.TryToSave(false));
                if (_event.type == Story.EventTypes.Robbery)
                {
                    blockSaves = true;
                }
            }
        }
    }
    /// <summary>
    /// Applies saved interior state by key, skipping keys not in InteriorsManager.interiors; a
    /// patronsChance of -1 leaves the current chance. Interior events and conversations are
    /// replaced wholesale.
    /// </summary>
    public static void LoadInteriors()
    {
        InteriorNPC.lastRandom = DataToSave.IMSTS.lastRandom;
        foreach (KeyValuePair<string, InteriorNPCToSave> _interior in DataToSave.IMSTS.interiors)
        {
            if (InteriorsManager.interiors.ContainsKey(_interior.Key))
            {
                if (InteriorsManager.interiors[_interior.Key].patrons != null)
                {
                    if (_interior.Value.patronsChance != -1)
                    {
                        InteriorsManager.interiors[_interior.Key].patrons.chance = _interior.Value.patronsChance;
                    }
                }
                InteriorsManager.interiors[_interior.Key].isLockedForNewcomers = _interior.Value.isLockedForNewcomers;
                InteriorsManager.interiors[_interior.Key].isLockedForPatrons = _interior.Value.isLockedForPatrons;
                InteriorsManager.interiors[_interior.Key].collider2denabled = _interior.Value.isCollider2dEnabled;
                InteriorsManager.interiors[_interior.Key].attachedEvent = _interior.Value.attachedEvent;
                InteriorsManager.interiors[_interior.Key].interacting = _interior.Value.interacting;
            }
        }
        InteriorsManager.Instance.eventsToSave = new Dictionary<string, List<InteriorsManager.InteriorEvent>>();
        foreach (KeyValuePair<string, List<InteriorsManager.InteriorEvent>> _event in DataToSave.IMSTS.events)
        {
            InteriorsManager.Instance.eventsToSave.Add(_event.Key, _event.Value);
        }
        InteriorsManager.intConversations.Clear();
        foreach (KeyValuePair<string, List<string>[][]> _event in DataToSave.IMSTS.intConversations)
        {
            InteriorsManager.intConversations.Add(_event.Key, _event.Value);
        }
    }

    /// <summary>
    /// Collects the save form of each active walker, skipping null entries; the list is sized up
    /// front to the walker count.
    /// </summary>
    static List<WalkerToSave> SaveActiveWalkers()
    {
        List<WalkerNPC> ActiveWalkers = Game.Instance.storyManager.ActiveWalkersToSave;
        List<WalkerToSave> TmpReturner = new List<WalkerToSave>(ActiveWalkers.Count);
        for (int walkers = 0; walkers < ActiveWalkers.Count; walkers++)
        {
            if (ActiveWalkers[walkers] != null)
            {
                TmpReturner.Add(ActiveWalkers[walkers].GetWalkerToSave());
            }
        }
        return TmpReturner;
    }
    static List<WaitEventSave> SaveWaitEvents()
    {
        List<WaitNPC> ActiveWaitEvents = Game.Instance.storyManager.ActiveWaitEventsToSave;
        List<WaitEventSave> TmpReturner = new List<WaitEventSave>(ActiveWaitEvents.Count);
        for (int waitEvents = 0; waitEvents < ActiveWaitEvents.Count; waitEvents++)
        {
            if (ActiveWaitEvents[waitEvents] != null)
            {
                TmpReturner.Add(ActiveWaitEvents[waitEvents].GetEventToSave());
            }
        }
        return TmpReturner;
    }
    /// <summary>
    /// Decides whether an autosave at day and hour is stale next to a new save at compareDay and
    /// compareHour, comparing times as plain integers. With compareHour 1900 and the previous day,
    /// only 1000 to 1659 for day 1, or 1200 to 1859 otherwise, survive: from 3/1900, 2/1500 stays
    /// and 2/1000 goes. Below 1300, earlier-day hours are first lowered by 400 (day 1 against day
    /// 2) or 600: from 3/1100, 2/1800 becomes 1200 and stays, 2/1600 becomes 1000 and goes.
    /// </summary>
    private static bool IsTooOld(int day, int hour, int compareDay, int compareHour)
    {
        if (compareHour == 1900 && day == compareDay - 1)
        {
            if (day == 1)
            {
                if (hour >= 1000 && hour <= 1659)
                {
                    return false;
                }
                return true;
            }
            else
            {
                if (hour >= 1200 && hour <= 1859)
                {
                    return false;
                }
                return true;
            }
        }
        // Same day below 1300: too old when at least 600 lower, so from 1100, 0500 goes and 0600
        // stays.
        if (compareHour < 1300)
        {
            if (day == compareDay)
            {
                if (hour <= compareHour - 600)
                {
                    return true;
                }
                return false;
            }
            if (day < compareDay)
            {
                if (compareDay == 2 && day == 1)
                {
                    hour = hour - 400;
                }
                else
                {
                    hour = hour - 600;
                }

                if (hour >= compareHour)
                {
                    return false;
                }
                return true;
            }
            return false;
        }
        // From 1300 on, any earlier day is too old.
        if (day < compareDay)
        {
            return true;
        }
        // Same 600 gap on the same day: from 1400, 0800 goes and 0900 stays.
        if (hour <= compareHour - 600)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Parses a digit string after dropping one leading zero; Int32.Parse would accept the zero
    /// too, so 0905 and 905 both give 905.
    /// </summary>
    public static int GiveIntFromString(string s)
    {
        int A = 0;
        if (s[0] == '0')
        {
            A = Int32.Parse(s.Substring(1));
        }
        else
        {
            A = Int32.Parse(s);
        }
        return A;
    }

    /// <summary>
    /// Removes day saves whose day, read from characters 11 and 12 after BeatCopSave, is later than
    /// Day, deleting each from the cloud before the disk. If this or the earlier in-day pruning
    /// removed anything, ProfileInfo is restamped and uploaded so the cloud's last-save time moves
    /// forward.
    /// </summary>
    private static void ClearSavedGamesUntillDay(int Day, bool beforeWasSomethingToRemove)
    {
        if (BeatCopSavesPath == null)
        {
            Debug.LogError("[InGameSaveManager]ClearSavedGamesUntillDay() profileDaySavesPath was null");
            return;
        }
        string directory = BeatCopSavesPath;
        DirectoryInfo info = new DirectoryInfo(directory);
        if (info == null)
        {
            Debug.LogError("[InGameSaveManager]ClearSavedGamesUntillDay() DirectoryInfo was null");
            return;
        }
        if (info.GetFiles() == null)
        {
            Debug.LogError("[InGameSaveManager]ClearSavedGamesUntillDay() info.GetFiles(); was null");
            return;
        }
        FileInfo[] fileInfo = info.GetFiles();
        List<FileInfo> Remover = new List<FileInfo>();
        foreach (FileInfo PATH in fileInfo)
        {
            int helpDay = GiveIntFromString(PATH.Name.Substring(11, 2));
            if (helpDay > Day)
            {
                Remover.Add(PATH);
            }
        }
        bool somethingToRemove = false;
        if (Remover.Count > 0)
        {
            somethingToRemove = true;
        }
        foreach (FileInfo deletedSaves in Remover)
        {
            DeleteSaveOnCloud(CreateSaveDescForSave(deletedSaves));
        }
        while (Remover.Count > 0)
        {
            Remover[Remover.Count - 1].Delete();
            Remover.RemoveAt(Remover.Count - 1);
        }
        if (somethingToRemove || beforeWasSomethingToRemove)
        {
            WriteToProfileInfo(profileStruct.GameOver, DateTime.Now);
            ModificateSaveOnCloud(CreateSaveDescForProfInfo());
        }
    }
    /// <summary>
    /// Resets per-session save state and unpauses time. Goals, Tickets, sceneDump and DataToSave
    /// are not touched.
    /// </summary>
    public static void ClearAutoSaveData()
    {
        tryToLoad = false;
        Game.Instance.PauseTime(false);
        activeNPCEvents.Clear();
        reusableNPCEvents.Clear();
        doneEvents.Clear();
        specialEvents.Clear();
        specialEventsToSave.Clear();
        slots.Clear();
        actors.Clear();
        actorsToSave.Clear();
        timerEvents.Clear();
        timerNPCs.Clear();
        eventsForcedSave.Clear();
    }
    /// <summary>
    /// Timer events rebuilt from the last load, or null if nothing was loaded.
    /// </summary>
    public static List<Story.Event> GetTimerEventFromLoad() {
        if (timerEventsToLoad != null)
        {
            List<Story.Event> AA = new List<Story.Event>();
            foreach (EventToSave E in timerEventsToLoad)
            {
                AA.Add(GetStoryEvent(E));
            }
            return AA;
        }
        return null;
    }
    /// <summary>
    /// Timer times from the last load; LoadGameOnDemand assigns both timer lists together.
    /// </summary>
    public static List<int> GetTimerTimeFromLoad()
    {
        if (timerEventsToLoad != null)
        {
            List<int> AA = new List<int>();
            foreach (int T in timerTimesToLoad)
            {
                AA.Add(T);
            }
            return AA;
        }
        return null;
    }
    /// <summary>
    /// Captures a story NPC's flags, attached event, position, last task and object name.
    /// </summary>
    static StoryNPCToSave GetStoryNPCToSave(StoryNPC SN)
    {
        StoryNPCToSave SNTS = new StoryNPCToSave(SN.IsClickable, SN.ContinueAction, SN.ForcedBreak, SN.AttachedEvent, SN.AutoActivate, SN.wasActivated, SN.ForcedFinish, SN.IsDuringConversation, SN.IsSelected, SN.Passive, SN.LastConversation, SN.TriggerReached, SN.gameObject.transform.position, SN.lastDoneTaskID, SN.gameObject.name);
        return SNTS;
    }
    /// <summary>
    /// Applies saved flags and the rebuilt attached event onto an existing StoryNPC and returns it;
    /// the saved position and name are not applied here.
    /// </summary>
    public static StoryNPC TransformStoryNPC(StoryNPC SN, StoryNPCToSave SNTS)
    {
        SN.IsClickable = SNTS.IsClickable;
        SN.ContinueAction = SNTS.ContinueAction;
        SN.ForcedBreak = SNTS.ForcedBreak;
        SN.AttachedEvent = GetStoryEvent(SNTS.AttachedEvent);
        SN.AutoActivate = SNTS.AutoActivate;
        SN.wasActivated = SNTS.wasActivated;
        SN.ForcedFinish = SNTS.forcedFinish;
        SN.IsDuringConversation = SNTS.IsDuringConversation;
        SN.IsSelected = SNTS.IsSelected;
        SN.Passive = SNTS.passive;
        SN.LastConversation = SNTS.lastConversation;
        SN.TriggerReached = SNTS.triggerReached;
        SN.lastDoneTaskID = SNTS.lastDoneTaskID;
        return SN;
    }
    static BehaviourTreeToSave GetBehaviourTreeToSave(BehaviorTree tree)
    {
        BehaviourTreeToSave BTTS = new BehaviourTreeToSave(tree.ExecutionStatus, tree.enabled, tree.StartWhenEnabled);
        return BTTS;
    }
    /// <summary>
    /// Applies the saved status and enabled flags to the given tree and returns the same tree.
    /// </summary>
    public static BehaviorTree TransformBehaviourTree(BehaviorTree tree, BehaviourTreeToSave BTTS)
    {
        tree.ExecutionStatus = BTTS.ExecutionStatus;
        tree.enabled = BTTS.enabled;
        tree.StartWhenEnabled = BTTS.StartWhenEnabled;
        return tree;
    }
    static List<CarSlot> GetSpecificEventCars()
    {
        return SpecificEventCars;
    }
    /// <summary>
    /// Adds a car-and-slot pair unless List.Contains already finds an equal one.
    /// </summary>
    public static void AddSpecificEventCar(string C, int S)
    {
        CarSlot CS = new CarSlot(C, S);
        if (!SpecificEventCars.Contains(CS))
        {
            SpecificEventCars.Add(CS);
        }
    }
    public static void RemoveSpecificEventCar(string C, int S)
    {
        CarSlot CS = new CarSlot(C, S);
        if (SpecificEventCars.Contains(CS))
        {
            SpecificEventCars.Remove(CS);
        }
    }
    /// <summary>
    /// Returns the live list, so the snapshot's SEC shares it with later Add and Remove calls.
    /// </summary>
    static List<CarSlot> SaveSpecificEventCars()
    {
        return SpecificEventCars;
    }
    /// <summary>
    /// Only the car of each saved pair is passed on; a null list does nothing.
    /// </summary>
    public static void LoadSpecificEventCars(List<CarSlot> SEC)
    {
        if (SEC != null)
        {
            foreach (CarSlot item in SEC)
            {
                Game.Instance.trafficManager.AddSpecificEventCar(item.car);
            }
        }
    }
    /// <summary>
    /// Newest day save by the day in characters 11 and 12; among equal days the first listed file
    /// is kept.
    /// </summary>
    public static FileInfo GetLastSavedDay(string p = "NO")
    {
        string directory = p;
        int WhatDay = -1;
        FileInfo returner = null;
        if (directory == "NO")
        {
            directory = BeatCopSavesPath;
        }
        DirectoryInfo info = new DirectoryInfo(directory);
        FileInfo[] fileInfo = info.GetFiles();
        foreach (FileInfo PATH in fileInfo)
        {
            int helpDay = GiveIntFromString(PATH.Name.Substring(11, 2));
            if (helpDay > WhatDay)
            {
                returner = PATH;
                WhatDay = helpDay;
            }
        }

        return returner;
    }
    /// <summary>
    /// Reads a plain-JSON day save and returns its GameVariables; an empty file returns null after
    /// a warning, and a missing one throws from File.Open.
    /// </summary>
    public static Dictionary<string, int> ReadDataFromSave(FileInfo SaveFile)
    {
        using (Stream DataStream = File.Open(SaveFile.FullName, FileMode.Open))
        {
            int length = (int)DataStream.Length;
            byte[] bytes = new byte[length];
            int numBytesToRead = (int)length;
            int numBytesRead = 0;
            int n;
            while ((n = DataStream.Read(bytes, numBytesRead, numBytesToRead - numBytesRead)) > 0)
            {
                numBytesRead += n;
            }

            // put the bytes into a string        
            System.Text.Encoding encoding = new System.Text.UTF8Encoding();
            string json = encoding.GetString(bytes);
            if (json.Length > 0)
            {
                Globals.SavedData SD = JsonConvert.DeserializeObject<Globals.SavedData>(json);
                Dictionary<string, int> TMPDic = SD.GameVariables;
                return TMPDic;
            }
            else
            {
                Debug.LogWarning("[Globals] Saved game could not be loaded");
                return null;
            }
        }
    }
    /// <summary>
    /// Reads GameVariables from an autosave. Zipped files go through the Save entry, and a JSON
    /// error there returns null. If the file cannot be opened as a zip or lacks a Save entry, the
    /// outer catch reads it again as plain JSON.
    /// </summary>
    public static Dictionary<string, int> ReadDataFromAutoSave(FileInfo SaveFile)
    {
        try
        {
            using (ZipFile zip = ZipFile.Read(SaveFile.FullName))
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (StreamReader sr = new StreamReader(ms))
                    {
                        zip["Save"].Extract(ms);
                        ms.Position = 0;
                        try
                        {
                            string Opened_Json = (string)sr.ReadToEnd();
                            InGameSaveManager.StructToSave mynew = JsonConvert.DeserializeObject<InGameSaveManager.StructToSave>(Opened_Json);
                            Dictionary<string, int> TMPDic = mynew.SDTS.GameVariables;
                            return TMPDic;
                        }
                        catch
                        {

                            Debug.LogWarning("[Globals] AutoSaved game could not be loaded");
                            return null;
                        }
                    }
                }
            }
        }
        catch
        {
            InGameSaveManager.StructToSave mynew = JsonConvert.DeserializeObject<InGameSaveManager.StructToSave>(System.IO.File.ReadAllText(SaveFile.FullName));
            Dictionary<string, int> TMPDic = mynew.SDTS.GameVariables;
            return TMPDic;
        }
    }

    /// <summary>
    /// Packs the current fire: a building fire keeps the first aux value of its event, a person
    /// fire the event's actor tag. Windows, the current window and the next windows are saved by
    /// individualNumber, with -1 when there is no current window.
    /// </summary>
    static FireToSave SaveFireManager(Fire CurrentFire)
    {
        string fireTag = string.Empty;
        int fireNumber = -1;
        if (Fire.type == Fire.Firetype.Building)
        {
            fireNumber = CurrentFire.storyEvent.aux[0];
        }
        else if (Fire.type == Fire.Firetype.Person)
        {
            fireTag = CurrentFire.storyEvent.actor;
        }
        List<FireWindowToSave> BThisWindows = new List<FireWindowToSave>();
        int BCFW = -1;
        List<int> BnextBurnWindows = new List<int>();
        if (Fire.CurrentFireBuilding != null)
        {
            if (Fire.CurrentFireBuilding.windows != null)
            {
                foreach (FireWindow fireW in Fire.CurrentFireBuilding.windows)
                {
                    BThisWindows.Add(new FireWindowToSave(fireW.individualNumber, fireW.IsBurning(), fireW.isLast, fireW.IHU, fireW.FD, fireW.FDL, fireW.FDR));
                }
            }
            if (Fire.CurrentFireBuilding.CFW != null)
            {
                BCFW = Fire.CurrentFireBuilding.CFW.individualNumber;
            }
            if (Fire.CurrentFireBuilding.NBW != null)
            {
                foreach (FireWindow fireW in Fire.CurrentFireBuilding.NBW)
                {
                    BnextBurnWindows.Add(fireW.individualNumber);
                }
            }
        }
        CurrentFireBuildingToSave CurrentFireBuilding = new CurrentFireBuildingToSave(BThisWindows, BCFW, BnextBurnWindows);
        return new FireToSave(Fire.type, fireNumber, CurrentFireBuilding, fireTag, Fire.TruckCalled, GetEventToSave(CurrentFire.storyEvent), fireNumber, CurrentFire.firetruckDelay);
    }
    #endregion
    #region PERF_TEST
    /// <summary>
    /// Deletes the files directly in a slot folder and one level down, keeping the folders and
    /// anything deeper, then rewrites the descriptions index. Inside the loops File is the FileInfo
    /// loop variable, so File.Delete() deletes that file.
    /// </summary>
    private static void ClearProfile(DirectoryInfo profileFolder)
    {
        foreach (DirectoryInfo folder in profileFolder.GetDirectories())
        {
            foreach (FileInfo File in folder.GetFiles())
            {
                Debug.Log("[InGameSaveManager]Deleting " + File.Name);
                File.Delete();
            }
        }
        foreach (FileInfo File in profileFolder.GetFiles())
        {
            Debug.Log("[InGameSaveManager]Deleting " + File.Name);
            File.Delete();
        }

        GameSavesDescriptionsFileControl();
    }
    /// <summary>
    /// Last-save time from SLOT1's ProfileInfo. A missing file gives DateTime.MinValue, which sorts
    /// before any real time. The file is read as a zip first and, if that fails, as plain JSON; a
    /// failure there too propagates to the caller.
    /// </summary>
    private static DateTime GetTimeFromProfileInfo()
    {
        if (!File.Exists(ProfileInfoFilePath))
        {
            Debug.Log("File not exist:" + ProfileInfoFilePath);
            return DateTime.MinValue;
        }
        try
        {
            using (ZipFile zip = ZipFile.Read(ProfileInfoFilePath))
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (StreamReader sr = new StreamReader(ms))
                    {
                        zip["ProfileInfo"].Extract(ms);
                        ms.Position = 0;
                        string Opened_Json = (string)sr.ReadToEnd();
                        InGameSaveManager.ProfileInfoStruct mynew = JsonConvert.DeserializeObject<InGameSaveManager.ProfileInfoStruct>(Opened_Json);
                        return mynew.LastSaveTime;
                    }
                }
            }
        }
        catch
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (StreamReader sr = new StreamReader(ms))
                {
                    string Opened_Json = (string)System.IO.File.ReadAllText(ProfileInfoFilePath);
                    InGameSaveManager.ProfileInfoStruct mynew = JsonConvert.DeserializeObject<InGameSaveManager.ProfileInfoStruct>(Opened_Json);
                    return mynew.LastSaveTime;
                }
            }
        }
    }
    /// <summary>
    /// Debug dump of a folder tree: the prefix has pluscount + 1 plus signs, so a top call with 0
    /// prints + for the folder, ++ for its subfolders, and files share their folder's prefix.
    /// </summary>
    private static void ShowDirectory(string path, int pluscount)
    {
        string plus = string.Empty;
        for (int i = 0; i <= pluscount; i++)
        {
            plus += "+";
        }
        Debug.Log(plus + path);
        foreach (var item in new DirectoryInfo(path).GetDirectories())
        {
            ShowDirectory(item.FullName, pluscount + 1);
        }
        foreach (var item in new DirectoryInfo(path).GetFiles())
        {
            Debug.Log(plus + item.FullName);
        }
    }
    /// <summary>
    /// First of SLOT1, SLOT2, SLOT3 found in the path, else BLAD.
    /// </summary>
    private static string GetSlotName(string path)
    {
        if (path.Contains("SLOT1"))
        {
            return "SLOT1";
        }
        else if (path.Contains("SLOT2"))
        {
            return "SLOT2";
        }
        else if (path.Contains("SLOT3"))
        {
            return "SLOT3";
        }
        return "BLAD";
    }
    /// <summary>
    /// Save folder named in the path, in-day first, else BLAD; the literal names carry the 18 of
    /// SAVE_GAME_VERSION.
    /// </summary>
    private static string GetSaveFolder(string path)
    {
        if (path.Contains("BeatCopInDaySaves18"))
        {
            return "BeatCopInDaySaves18";
        }
        else if (path.Contains("BeatCopSaves18"))
        {
            return "BeatCopSaves18";
        }
        return "BLAD";
    }

    /// <summary>
    /// Loads ProfileInfo into profileStruct; unlike GetTimeFromProfileInfo there is no fallback, so
    /// a missing or non-zip file throws.
    /// </summary>
    public static void ReadProfileInfo()
    {
        using (ZipFile zip = ZipFile.Read(ProfileInfoFilePath))
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (StreamReader sr = new StreamReader(ms))
                {
                    Debug.Log("<color=\"blue\"> ===---===Try to unzip ProfileInfo from:" + ProfileInfoFilePath + "===---===</Color>");
                    zip["ProfileInfo"].Extract(ms);
                    ms.Position = 0;
                    string Opened_Json = (string)sr.ReadToEnd();
                    InGameSaveManager.ProfileInfoStruct mynew = JsonConvert.DeserializeObject<InGameSaveManager.ProfileInfoStruct>(Opened_Json);
                    profileStruct = mynew;
                }
            }
        }
    }
    /// <summary>
    /// Stamps profileStruct.LastSaveTime with time and writes profileStruct as a zip with one
    /// ProfileInfo entry. The GameOver value written is the one already in profileStruct;
    /// SwitchGameOver sets it there before calling.
    /// </summary>
    public static void WriteToProfileInfo(bool gameover, DateTime time)
    {
        profileStruct.LastSaveTime = time;
        using (ZipFile zip = new ZipFile())
        {
            Debug.Log("<color=\"blue\"> ===---===Try to zip ProfileInfo for:" + ProfileInfoFilePath + "===---===</Color>");
            zip.ParallelDeflateThreshold = -1;
            zip.AddEntry("ProfileInfo", JsonConvert.SerializeObject(profileStruct, Formatting.None));
            zip.Save(ProfileInfoFilePath);
        }
    }
    #endregion
}
