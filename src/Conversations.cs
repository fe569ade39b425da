/*
 * Loads dialogue from per-day JSON resources into a static table keyed by lowercased conversation
 * name, then plays it through pooled speech bubbles. Three playback modes share this component:
 * Say shows one message under the player, Talk runs a branching conversation coroutine while game
 * time is slowed, and Chat shows short lines over an NPC without player input. Each mode keeps its
 * own coroutine, bubble and in-progress flag, and its Stop method cancels the coroutine and closes
 * the bubble. Talk stops all three modes before it starts, Say is ignored while a Talk runs, and
 * Chat is ignored while a Talk or Say runs. A scene load stops everything and despawns all
 * bubbles.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Conversations : MonoBehaviour
{
#region Enums and Tables

    /// <summary>
    /// One row of a conversation. A token with one line is spoken text, and a token with two lines
    /// is a player choice whose two rewards name the conversations to jump to. stringID runs
    /// parallel to lines and gives the key for each Strings lookup.
    /// </summary>
    public class Token
    {
        public string name;
        public string actor;
        public List<string> conditions;
        public List<string> lines;
        public List<string> rewards;
        public List<string> stringID;

        /// <summary>
        /// conditions is not assigned here; LoadConversations sets it from the cleaned sheet data.
        /// </summary>
        public Token() {
            name = string.Empty;
            actor = string.Empty;
            lines = new List<string>();
            rewards = new List<string>();
            stringID = new List<string>();
        }
    }

    /// <summary>
    /// Shape of one JSON record in a day's conversation resource. Rows are grouped into one
    /// conversation while consecutive rows share the same CONVERSATION value, compared in
    /// lowercase.
    /// </summary>
    class ConversationsRow
    {
        public string CONVERSATION { get; set; }

        public string ACTOR { get; set; }

        public List<string> CONDITIONS { get; set; }

        public List<string> LINES { get; set; }

        public List<string> REWARDS { get; set; }

        public List<string> STRING_ID { get; set; }
    }

#endregion

#region Privates

    private static Conversations _instance;

    /// <summary>
    /// Static, so loaded conversations outlive scene changes and component instances. Keys are
    /// lowercased at load and lookups do not lowercase, so callers must pass lowercase ids. A later
    /// run or file with the same name replaces the earlier entry.
    /// </summary>
    static Dictionary<string, List<Token>> conversations = new Dictionary<string, List<Token>>();

    /// <summary>
    /// Rows of the most recently parsed resource; it is replaced for each file LoadConversations
    /// reads.
    /// </summary>
    List<ConversationsRow> loadedEvents;

    Bubble talkBubble;
    Bubble sayBubble;
    Bubble chatBubble;

    /// <summary>
    /// Transform of the last bubble spawned by any mode. Because it is shared, only the typed
    /// bubble fields identify which bubble belongs to which mode.
    /// </summary>
    Transform bubbleHandle;

    Coroutine talkCoroutine;
    Coroutine sayCoroutine;
    Coroutine chatCoroutine;

    bool _sayInProgress;
    bool chatInProgress;

    float conversationSpeedMod;
    public static float conversationSpeedValue = 100f;

    /// <summary>
    /// Set by every Talk call, even when the id is not found. It is invoked only when
    /// ConversationCoroutine reaches its end, and not when TalkStop cancels it.
    /// </summary>
    System.Action endTalkCallback;

    private const float SHORT_TIME = 1.5f;

    /// <summary>
    /// Actor names that LoadConversations accepts after lowercasing. Any other name is replaced
    /// with "player" and a warning is logged.
    /// </summary>
    List<string> allowedActors = new List<string> {
        "player",
        "actor",
        "middle",
        "policeman",
        "radio",
        "phone",
        "intercom",
        "thought",
        "fat_mike_dying",
        "paramedic1",
        "captain",
        "reporter1"
    };

#endregion

#region Properties

    /// <summary>
    /// Assigned in Awake. A second instance logs an error but still replaces the first.
    /// </summary>
    public static Conversations Instance {
        get {
            return _instance;
        }
        private set {
            if (_instance != null) {
                Debug.LogError("[Conversations] Singleton already set");
            }
            _instance = value;
        }
    }

    public bool TalkInProgress { get; private set; }

    /// <summary>
    /// Returns true when PC can initialize new chat
    /// </summary>
    public bool CanChat {
        get { return !TalkInProgress && !sayInProgress && !chatInProgress; }
    }

    /// <summary>
    /// Is a conversation involving the radio in progress?
    /// </summary>
    public bool RadioStarted {get;set;}

#endregion

#region Public Methods

    /// <summary>
    /// Player.dontcloseme is set only when the flag goes from true to false, which happens when a
    /// Say ends or is stopped. Setting it to true, or to false while it is already false, leaves
    /// the player untouched.
    /// </summary>
    private bool sayInProgress {
        get {
            return _sayInProgress;
        }

        set {
            if (_sayInProgress && !value) {
                Player.dontcloseme = true;
            }
            _sayInProgress = value;
        }
    }

    /// <summary>
    /// Subscribes to scene loads so that every running Talk, Say and Chat is cancelled when a scene
    /// changes.
    /// </summary>
    private void Awake() {
        Instance = this;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    /// <summary>
    /// Returns true if given conversation is defined in Conversations.xlsx file
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public bool CheckConversation(string id) {
        // Keys are stored in lowercase, so an id written with capitals returns false even if the
        // sheet spelled it that way.
        return conversations.ContainsKey(id);
    }

    /// <summary>
    /// Returns conversation as a list of tokens
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public static List<Token> GetConversation(string conversationId) {
        // Returns the stored list itself, so a change made through it (as UpdateLine does) alters
        // the shared table. A missing id logs an error and returns null, and every caller in this
        // class checks for null.
        if (conversations.ContainsKey(conversationId)) {
            return conversations[conversationId];
        }
        else {
            Debug.LogError("[Conversations] Conversation not found: " + conversationId);
            return null;
        }
    }

    /// <summary>
    /// Temporarily change the line's contents (change is recorded in the Strings hashtable)
    /// </summary>
    /// <param name="conversationId"></param>
    /// <param name="index"></param>
    /// <param name="update">New line contents</param>
    public void UpdateLine(string conversationId, int index, string update) {
        // Writes the new text to Strings under the line's ID and also into the cached token, so
        // both lookups agree. Only lines[0] is replaced, so on a two-option token only the first
        // option changes.
        var stringId = GetId(conversationId, index);
        Strings.UpdateDatabase(stringId, update);

        var tokens = GetConversation(conversationId);
        if (tokens != null && index < tokens.Count) {
            tokens[index].lines[0] = update;
        }
    }

    /// <summary>
    /// Get unique string ID of a given conversation line. Use empty index for first line
    /// </summary>
    /// <param name="conversationId"></param>
    /// <param name="index"></param>
    /// <returns></returns>
    public string GetId(string conversationId, int index = 0) {
        var conv = GetConversation(conversationId);
        // Only the token's first string ID is returned. A missing conversation or an index at or
        // past the end gives an empty result.
        if (conv != null && index < conv.Count) {
            return conv[index].stringID[0];
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns one line of a given conversation
    /// </summary>
    /// <param name="conversationId">Conversation name (conversation must exist in Data/Conversations.xlsx)</param>
    /// <param name="index">Line index, default index is 0 (first line)</param>
    /// <returns></returns>
    public string GetLine(string conversationId, int index = 0) {
        var conv = GetConversation(conversationId);
        if (conv != null && index < conv.Count) {
            // Resolves the text the same way playback does, by passing the line's first string ID
            // together with the sheet text to Strings.GetString.
            return Strings.GetString(conv[index].stringID[0], conv[index].lines[0]);
        }
        return string.Empty;
    }

    /// <summary>
    /// Counts every token, including option tokens and tokens whose conditions would skip them
    /// during playback.
    /// </summary>
    public int GetNumberOfLines(string id) {
        var conv = GetConversation(id);
        if (conv != null) {
            return conv.Count;
        }
        else {
            return 0;
        }
    }

    /// <summary>
    /// Spawn a message for player
    /// </summary>
    /// <param name="message"></param>
    public void Say(string message, bool radio = false) {
        // The call is ignored while a Talk is running. Otherwise any earlier Say is cut off first,
        // so only one say bubble exists at a time.
        if (!TalkInProgress) {
            SayStop();
            sayInProgress = true;

            if (radio) {
                bubbleHandle = PathologicalGames.PoolManager.Pools["Bubbles"].Spawn("RadioBubble");
            }
            else {
                bubbleHandle = PathologicalGames.PoolManager.Pools["Bubbles"].Spawn("KellyBubble");
            }

            sayBubble = bubbleHandle.gameObject.GetComponent<Bubble>();
            sayBubble.AddText(message);
            // Both branches show the bubble under the player's avatar. The radio path only adds
            // the radio animation, which SayCoroutine stops when it ends.
            if (radio) {
                Globals.StartRadioAnim();
                sayBubble.Show(Game.Instance.PC.AvatarTransform, Bubble.Placement.Bottom);
            }
            else {
                sayBubble.Show(Game.Instance.PC.AvatarTransform, Bubble.Placement.Bottom);
            }
            Notebook.Hide();
            Belt.Instance.CloseMobileRadioMenu();

            // The coroutine handle is kept so SayStop can cancel it. Only the message length is
            // passed on, because the display time is derived from it.
            sayCoroutine = StartCoroutine(SayCoroutine(message.Length, radio));
        }
    }

    /// <summary>
    /// Coroutine form that must be run with StartCoroutine. After the delay, the Say is still
    /// dropped if a Talk has started in the meantime.
    /// </summary>
    public IEnumerator Say(string message, float delay, bool radio = false) {
        yield return new WaitForSeconds(delay);
        Say(message, radio);
    }

    /// <summary>
    /// Stop the Say chatter in progress.
    /// </summary>
    public void SayStop() {
        // Cancelling the coroutine skips its closing steps, so only the bubble close, the flag
        // reset and the clearing of RadioStarted happen here.
        if (sayInProgress) {
            StopCoroutine(sayCoroutine);
            sayBubble.CloseWindow();
            sayInProgress = false;
            RadioStarted = false;
        }
    }

    /// <summary>
    /// Let the message hang in the air at least 0.3 seconds before a click can skip it,
    /// then close the bubble.
    /// </summary>
    private IEnumerator SayCoroutine(int length, bool radio) {
        Notebook.Hide();
        Belt.Instance.CloseMobileRadioMenu();

        // Example: if Game.TextVisibleTime returns 2 s for the message, the bubble stays up for at
        // most 2.3 s.
        float timeout = Game.TextVisibleTime(length) + 0.3f;

        bool skip = false;
        float deadZone = 0f;
        while (timeout > 0 && !skip) {
            yield return null;
            timeout = Mathf.Max(0, timeout - Time.deltaTime);
            deadZone += Time.deltaTime;
            
            // A left click counts only outside cutscenes, but the trailing cutscene check blocks
            // both buttons during a cutscene. A click also counts only after 0.3 s have passed
            // since the bubble appeared.
            skip = ((Input.GetMouseButtonDown(0) && !CutsceneManager.IsActive) ||
            Input.GetMouseButtonDown(1)) && deadZone >= 0.3f && !CutsceneManager.IsActive;
        }

        // For a radio Say, the static sound and the stop of the radio animation happen only here,
        // after the timeout runs out or the player skips.
        if (radio) {
            Sounds.PostEvent("Play_Comm_Static", gameObject);
            Globals.StopRadioAnim();
        }

        sayBubble.CloseWindow();
        sayInProgress = false;
    }

    /// <summary>
    /// Collects distinct actors in order of first appearance, including actors of tokens whose
    /// conditions would skip them. An unknown id gives an empty list.
    /// </summary>
    public List<string> GetConversationActors(string conversationId) {
        List<string> actors = new List<string>();
        var conv = GetConversation(conversationId);
        if (conv == null) return actors;
        foreach(var line in conv) {
            if (actors.Contains(line.actor)) continue;
            actors.Add(line.actor);
        }
        return actors;
    }

    /// <summary>
    /// Make the player receive a radio call with the given conversation.
    /// </summary>
    public void RadioCall(string conversationId) {
        // Nothing is played here. The method points the player at the story manager's radio NPC,
        // stores the conversation id and changes the player state.
        Game.Instance.PC.Other = Game.Instance.storyManager.radioNPC.gameObject;
        Game.Instance.PC.nonEventRadioConversationId = conversationId;
        Game.Instance.PC.ChangeState(PlayerState.NonEventRadioCalled);
    }

    /// <summary>
    /// Start a conversation with chat bubbles
    /// </summary>
    /// <param name="player">Player</param>
    /// <param name="npc">Player's NPC interlocutor</param>
    /// <param name="conversationID">Name of the conversation to start</param>
    /// <param name="interior">Set to non-null ONLY IF conversation takes place inside of a building</param>
    public void Talk(GameObject player, GameObject npc, string conversationID, InteriorNPC interior = null, System.Action
        endTalkCallback = null) {
        // The callback is stored before the id is checked, so a missing conversation leaves the
        // new callback in place without ever running it.
        this.endTalkCallback = endTalkCallback;
        Debug.Log("[Conversations] Starting talk: " + conversationID);
        List<Token> conversation = GetConversation(conversationID);
        if (conversation != null) {
            // All three modes are stopped so a new Talk never overlaps a Say or Chat bubble.
            // TalkStop may reset the time scale to 1, and the new coroutine then sets it to 0.1
            // again.
            TalkStop();
            SayStop();
            ChatStop();
            Notebook.Hide();
            Belt.Instance.CloseMobileRadioMenu();
            talkCoroutine = StartCoroutine(ConversationCoroutine(player, npc, conversation, interior));
        }
    }

    /// <summary>
    /// Randomly produce a conversation ID based on the prefix given. If a suffix is given, the conversation
    /// must end with that as well.
    /// </summary>
    public string GetRandomConversationID(string prefix, string suffix = "") {
        // Prefix and suffix are matched case-sensitively against the lowercased keys. Example:
        // prefix "junk_" with keys junk_a, junk_b and talk_c gives two matches, and one is picked
        // uniformly. No match returns an empty string.
        List<string> matches = new List<string>();
        foreach (string id in conversations.Keys) {
            if (id.StartsWith(prefix)) {
                if (string.IsNullOrEmpty(suffix) || id.EndsWith(suffix))
                    matches.Add(id);
            }
        }

        if (matches.Count > 0) {
            int selected = UnityEngine.Random.Range(0, matches.Count);
            return matches[selected];
        }

        return string.Empty;
    }

    /// <summary>
    /// Stop current conversation at the earliest possibility
    /// </summary>
    public void TalkStop() {
        // Cancelling skips the coroutine's closing steps. endTalkCallback is therefore not invoked
        // and StopRadioAnim is not called here, but the time scale is restored.
        if (TalkInProgress) {
            StopCoroutine(talkCoroutine);
            talkBubble.CloseWindow();
            TalkInProgress = false;
            RadioStarted = false;
            // End the NPC time dilation
            Game.Instance.TimeScale = 1f;
        }
    }

#endregion

#region Private Methods

    /// <summary>
    /// Plays tokens inside a do-while loop. Each pass walks the current list, and a GoTo reward or
    /// an option choice replaces the list, sets done to false and breaks out, so the walk restarts
    /// on the new list. Game time is held at 0.1 for the whole talk.
    /// </summary>
    private IEnumerator ConversationCoroutine(GameObject player, GameObject npc, List<Token> conversation, InteriorNPC interior) {
        TalkInProgress = true;
        bool done = false;
        int choice = 0;
        Transform playerTransform = player.transform;
        Transform npcTransform;

        // In a level 0 interior, and when no NPC is given, the player's transform is used as the
        // speaker anchor. Level 0 interiors then place NPC bubbles on their own actor nodes
        // further down.
        if(interior != null && interior.attachedEvent.level == 0) {
            npcTransform = playerTransform;
        }
        else if(npc == null) {
            npcTransform = playerTransform;
        }
        else {
            npcTransform = npc.transform;
        }

        Game.Instance.TimeScale = 0.1f;

        do {
            // An empty list ends the talk at once. The closing steps after the loop still run.
            if (conversation.Count == 0) {
                Debug.LogError("[Conversations] Empty conversation label");
                break;
            }

            for (int i = 0; i < conversation.Count; i++) {
                // done is set at every token, so a pass that reaches the end of the list ends the
                // do loop. Only a successful jump sets it back to false before leaving the for
                // loop.
                done = true;
                Token token = conversation[i];

                // During a cutscene, the anchor follows whichever cutscene actor speaks this
                // token.
                if (CutsceneManager.IsActive) {
                    npcTransform = Game.Instance.cutsceneManager.GetActor(token.actor).transform;
                }

                bool left;

                // left is true when the player is left of the speaker, or left of the interior's
                // actor node. Player bubbles then go Left and NPC bubbles go Right, so each bubble
                // sits on its speaker's outer side.
                if(interior != null) {
                    left = playerTransform.position.x < interior.actorNode.transform.position.x;
                }
                else {
                    left = playerTransform.position.x < npcTransform.position.x;
                }

                if (!Globals.CheckConditions(token.conditions)) {
                    // if conditions are not right, go to the next token
                    continue;
                }

                bool skip = false;
                float timeout;
                // One line means spoken text and two lines mean a choice. A token with any other
                // count is passed over without output.
                if (token.lines.Count == 1) {
                    // Playback waits, checking once per frame, for as long as Globals.Sleep is
                    // positive.
                    while (Globals.Sleep > 0) {
                        yield return null;
                    }

                    // The actor picks the bubble prefab. A radio token starts the radio animation
                    // only if RadioStarted is not already set.
                    if (token.actor == "radio") {
                        if (!RadioStarted) {
                            Globals.StartRadioAnim();
                        }
                        bubbleHandle = PathologicalGames.PoolManager.Pools["Bubbles"].Spawn("RadioBubble");
                    }
                    else if (token.actor == "thought") {
                        bubbleHandle = PathologicalGames.PoolManager.Pools["Bubbles"].Spawn("ThoughtBubble");
                    }
                    else if (token.actor == "phone" || token.actor == "intercom") {
                            bubbleHandle = PathologicalGames.PoolManager.Pools["Bubbles"].Spawn("PhoneBubble");
                    }
                    else if (token.actor == "player") {
                        bubbleHandle = PathologicalGames.PoolManager.Pools["Bubbles"].Spawn("KellyBubble");
                    }
                    else if (token.actor == "middle") {
                        bubbleHandle = PathologicalGames.PoolManager.Pools["Bubbles"].Spawn("SpeechBubbleMiddle");
                    }
                    else {
                        bubbleHandle = PathologicalGames.PoolManager.Pools["Bubbles"].Spawn("SpeechBubble");
                    }
                    talkBubble = bubbleHandle.gameObject.GetComponent<Bubble>();
                    string message = Strings.GetString(token.stringID[0], token.lines[0]);
                    talkBubble.AddText(message);
                    // In a cutscene every line lasts a fixed 2 s and cannot be skipped. Otherwise
                    // the duration follows the message length plus 0.3 s.
                    if (!CutsceneManager.IsActive) {
                        timeout = Game.TextVisibleTime(message.Length) + 0.3f;
                    }
                    else {
                        timeout = 2f;
                    }
                    // Placement is checked in priority order: cutscene first, then an active radio
                    // (under the player), then the actor. In a level 0 interior, player, middle
                    // and other-actor bubbles go on the interior's registered node actor, using
                    // that node's own placement.
                    if (CutsceneManager.IsActive) {
                        talkBubble.Show(npcTransform, (left) ? Bubble.Placement.Left : Bubble.Placement.Right);
                    }
                    else if (RadioStarted) {
                        talkBubble.Show(playerTransform, Bubble.Placement.Bottom);
                    }
                    else if (token.actor == "player" || token.actor == "thought") {
                        if (interior == null || interior.attachedEvent.level != 0) {
                            talkBubble.Show(playerTransform, left ? Bubble.Placement.Left : Bubble.Placement.Right);
                        }
                        else {
                            talkBubble.Show(interior.Actors[interior.playerNode.transform], interior.playerNode.placement);
                        }
                    }
                    else if (token.actor == "phone") {
                        talkBubble.Show(playerTransform, Bubble.Placement.Bottom);
                    }
                    else if (token.actor == "intercom") {
                        talkBubble.Show(npcTransform, Bubble.Placement.Bottom);
                    }
                    else if (token.actor == "middle") {
                        if (interior == null || interior.attachedEvent.level != 0 || !interior.Actors.ContainsKey(interior.middleNode.transform)) {
                            talkBubble.Show(playerTransform, left ? Bubble.Placement.Right : Bubble.Placement.Left);
                        }
                        else {
                            talkBubble.Show(interior.Actors[interior.middleNode.transform], interior.middleNode.placement);
                        }
                    }
                    else {
                        if (interior == null || interior.attachedEvent.level != 0 || !interior.Actors.ContainsKey(interior.actorNode.transform)) {
                            talkBubble.Show(npcTransform, left ? Bubble.Placement.Right : Bubble.Placement.Left);
                        }
                        else {
                            talkBubble.Show(interior.Actors[interior.actorNode.transform], interior.actorNode.placement);
                        }
                    }
                    // While a radio call is active, each line also makes the belt's mobile radio
                    // blink.
                    if (RadioStarted) {
                        Belt.Instance.Blink(Belt.BeltElement.MobileRadio);
                    }

                    skip = false;
                    float deadZone = 0f;
                    while (timeout > 0f && !skip) {
                        yield return null;
                        timeout = Mathf.Max(0f, timeout - Time.deltaTime);
                        deadZone += Time.deltaTime;

                        // A mouse button, Space or either submit button skips the line, but only
                        // after 0.1 s and never during a cutscene.
                        skip = (!CutsceneManager.IsActive && deadZone >= 0.1f &&
                            (Input.GetMouseButtonDown(0) ||
                             Input.GetMouseButtonDown(1) ||
                             GlobalInput.GetKeyDown(KeyCode.Space) ||
                             Input.GetButtonDown("IOSTV SUBMIT") ||
                             Input.GetButtonDown("IOSTV SUBMIT VOL 2")
                             ));
                    }

                    talkBubble.CloseWindow();
                    if (RadioStarted && !GameSettings.RecordingMode) {
                        Sounds.PostEvent("Play_Comm_Static", gameObject);
                    }

                    // Clean up and prepare for the next segment

                    Globals.GoTo = null;
                    // These globals are cleared before the rewards run, so that only values set by
                    // this token's rewards are acted on below.
                    Globals.ActorToHide = null;
                    Globals.ActorToShow = null;

                    // Rewards first, since sometimes we might turn the radio off.
                    if (token.rewards.Count != 0) {
                        Globals.Rewards(token.rewards);
                    }

                    // Hide and show names left in Globals after the rewards ran are applied to the
                    // interior actor or the player avatar.
                    if(!string.IsNullOrEmpty(Globals.ActorToHide)) {
                        HideActor(interior, Globals.ActorToHide);
                    }
                    if(!string.IsNullOrEmpty(Globals.ActorToShow)) {
                        ShowActor(interior, Globals.ActorToShow);
                    }

                    // A GoTo replaces the list and restarts at its first token. An unknown target
                    // logs an error and ends the talk, because done is still true.
                    if (Globals.GoTo != null) {
                        conversation = GetConversation(Globals.GoTo);
                        if (conversation != null) {
                            // Reset to be not done and try next token
                            done = false;
                            break;
                        }
                        else {
                            Debug.LogError("[Conversations] Go to conversation not found: " + Globals.GoTo);
                            break;
                        }
                    }
                }
                else if (token.lines.Count == 2) {
                    // Chain options
                    while (Globals.Sleep > 0) {
                        yield return null;
                    }

                    // The options bubble is always anchored to the player. A token whose actor is
                    // not the player only triggers a warning.
                    bubbleHandle = PathologicalGames.PoolManager.Pools["Bubbles"].Spawn("OptionsBubble");
                    talkBubble = bubbleHandle.GetComponent<Bubble>();
                    talkBubble.AddOptions(
                        Strings.GetString(token.stringID[0], token.lines[0]),
                        Strings.GetString(token.stringID[1], token.lines[1])
                        );
                    if (token.actor != "player") {
                        Debug.LogWarning("[Conversations] Options bubble is available only for player");
                    }
                    talkBubble.Show(playerTransform, left ? Bubble.Placement.Left : Bubble.Placement.Right);

                    // The player has 10 s to choose. The slider shows the remaining share as a
                    // percentage; for example, 4 s left gives 40.
                    timeout = 10f;
                    while (timeout > 0f && talkBubble.GetChoice() == 0) {
                        yield return null;
                        timeout = Mathf.Max(0f, timeout - Time.deltaTime);
                        talkBubble.slider.value = timeout * 100 / 10f;
                    }

                    // GetChoice returns 0 while nothing is picked, and the result is used 1-based
                    // below. A timeout therefore counts as choice 1.
                    choice = talkBubble.GetChoice();
                    if (choice == 0) {
                        choice = 1;
                    }

                    talkBubble.CloseWindow();

                    // For an option token the two rewards are conversation ids rather than
                    // commands: choice 1 jumps to rewards[0] and choice 2 to rewards[1]. Any other
                    // reward count ends the talk.
                    if (token.rewards.Count != 2) {
                        Debug.LogError("[Conversations] Options links not specified correctly in: " + token.name);
                        break;
                    }

                    conversation = GetConversation(token.rewards[choice - 1]);
                    if (conversation != null) {
                        // This sets done to false so the outer do loop repeats.
                        done = false;
                        break;
                    }
                    else {
                        Debug.LogError("[Conversations] Options links not specified correctly in: " + token.name);
                        break;
                    }
                }
            }
        } while (!done);
        // These closing steps run only when the loop ends by itself: the radio animation stops,
        // the time scale returns to 1, the flag clears and the callback fires.
        if(RadioStarted) {
            Globals.StopRadioAnim();
        }

        // End the NPC time dilation
        Game.Instance.TimeScale = 1f;
        TalkInProgress = false;

        if (endTalkCallback!=null) {
            endTalkCallback();
        }
    }

    private void ShowActor(InteriorNPC interior, string actorToShow) {
        // A missing actor is only logged and then skipped, for any name other than "player".
        if(interior != null && interior.GetInteriorActor(actorToShow) == null) {
            Debug.LogWarning("[Conversations] No such actor position as" + actorToShow);
        }

        if (actorToShow == "player") {
            Game.Instance.PC.avatar.GetComponent<SpriteRenderer>().enabled = true;
        }
        else if (interior != null && interior.GetInteriorActor(actorToShow) != null) {
            interior.GetInteriorActor(actorToShow).go.GetComponent<SpriteRenderer>().enabled = true;
        }
    }

    /// <summary>
    /// Mirrors ShowActor. "player" disables the avatar's renderer even outside an interior. Any
    /// other name acts only inside an interior where that actor exists; otherwise only a warning is
    /// logged.
    /// </summary>
    private void HideActor(InteriorNPC interior, string actorToHide) {
        if (interior != null && interior.GetInteriorActor(actorToHide) == null) {
            Debug.LogWarning("[Conversations] No such actor position as" + actorToHide);
        }

        if(actorToHide == "player") {
            Game.Instance.PC.avatar.GetComponent<SpriteRenderer>().enabled = false;
        }
        else if (interior != null && interior.GetInteriorActor(actorToHide) != null) {
            interior.GetInteriorActor(actorToHide).go.GetComponent<SpriteRenderer>().enabled = false;
        }
    }

    /// <summary>
    /// Spawn short messages over the NPC and player
    /// </summary>
    /// <param name="npc"></param>
    /// <param name="conversationID"></param>
    public void Chat(GameObject npc, string conversationID) {
        // A Chat never interrupts a Talk or Say. A Chat that is already running is replaced.
        if (TalkInProgress || sayInProgress) return;

        List<Token> conversation = GetConversation(conversationID);
        if (conversation != null) {
            ChatStop();
            chatCoroutine = StartCoroutine(ChatCoroutine(npc, conversation));
        }
    }

    /// <summary>
    /// Plays every token in order with no condition checks, no skipping and no option handling,
    /// reading only the first line of each token. Globals.Rewards runs for each token after its
    /// bubble closes, even when its list is empty.
    /// </summary>
    private IEnumerator ChatCoroutine(GameObject npc, List<Token> conversation) {
        chatInProgress = true;
        foreach (Token token in conversation) {
            if (token.actor == "player") {
                bubbleHandle = PathologicalGames.PoolManager.Pools["Bubbles"].Spawn("KellyBubble");
            }
            else {
                bubbleHandle = PathologicalGames.PoolManager.Pools["Bubbles"].Spawn("SpeechBubble");
            }
            chatBubble = bubbleHandle.gameObject.GetComponent<Bubble>();
            string message = Strings.GetString(token.stringID[0], token.lines[0]);
            chatBubble.AddText(message);
            float timeout = Game.TextVisibleTime(message.Length) + 0.3f;
            if (token.actor == "player") {
                chatBubble.Show(Game.Instance.PC.AvatarTransform, Bubble.Placement.Bottom);
            }
            else {
                chatBubble.Show(npc.transform, Bubble.Placement.Bottom);
            }
            yield return new WaitForSeconds(timeout);
            chatBubble.CloseWindow();

            // Execute the command
            Globals.Rewards(token.rewards);
        }
        chatInProgress = false;
    }

    /// <summary>
    /// Stop current chat at the earliest possibility
    /// </summary>
    public void ChatStop() {
        // Stopping here means the rewards of the current token and all remaining tokens never run.
        if (chatInProgress) {
            StopCoroutine(chatCoroutine);
            chatBubble.CloseWindow();
            chatInProgress = false;
            RadioStarted = false;
        }
    }

    /// <summary>
    /// After the three modes are stopped, every bubble in the pool is despawned so none carry into
    /// the new scene.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
        // Reset everything
        TalkStop();
        ChatStop();
        SayStop();
        PathologicalGames.PoolManager.Pools["Bubbles"].DespawnAll();
    }

    /// <summary>
    /// Tries to load all conversations specific to current story day, and all general junk conversations
    /// </summary>
    public void LoadConversations() {
        Debug.Log("[Conversations] Loading conversations...");
        // Index 0 is loaded unless IgnoreDay0 is set, and so is the index equal to
        // Globals.CurrentDay. Index 0 builds its path from 0 itself, while the current day uses
        // days[i]. Example: with CurrentDay 3 and days {0,1,2,5}, the Day 000 and Day 005
        // resources are read.
        List<int> days = GameSettings.GetDaysList();

        for (int i = 0; i < days.Count; i++) {
            // DO/DI exist as files but they don't have days
            if (!GameSettings.IgnoreDay0 && i == 0 || i == Globals.CurrentDay) {
                string resourcePath;
                if (i == 0) {
                    resourcePath = string.Format("Beat Cop Data Day {0:D3}/Conversations{0:D3}", i);
                }
                else {
                    resourcePath = string.Format("Beat Cop Data Day {0:D3}/Conversations{0:D3}", days[i]);
                }

                var asset = Resources.Load(resourcePath) as TextAsset;

                // End the loop when json does not exist, all standard conversations are loaded
                if (asset == null) {
                    break;
                }

                Debug.Log("[Conversations] Loaded data from: " + resourcePath);

                loadedEvents = JsonConvert.DeserializeObject<List<ConversationsRow>>(asset.text);

                string currentConversation = string.Empty;
                List<Token> tokens = new List<Token>();

                Token token = new Token();
                // Rows are grouped into consecutive runs of the same lowercased CONVERSATION name.
                // A change of name stores the finished run under its name. Example: rows A, A, B
                // store A with two tokens when B begins, and B is stored after the loop.
                foreach (var result in loadedEvents) {
                    // When loading the same conversation, add new tokens to it
                    if (currentConversation != result.CONVERSATION.ToLower() && currentConversation != string.Empty) {
                        conversations[currentConversation] = tokens;
                        tokens = new List<Token>();
                    }

                    currentConversation = result.CONVERSATION.ToLower();

                    token = new Token();
                    token.name = currentConversation;
                    var lowerActor = result.ACTOR.ToLower();
                    if(allowedActors.Contains(lowerActor)) {
                        token.actor = lowerActor;
                    }
                    else {
                        token.actor = "player";
                        Debug.LogWarningFormat("[Conversations] Invalid actor: {0} in conversation: {1}", lowerActor, currentConversation);
                    }
                    // Conditions are cleaned, precompiled and then checked once at load time, and
                    // the check's result is not used here.
                    token.conditions = Globals.CleanData(result.CONDITIONS);
                    Globals.PrecompileConditions(token.conditions);
                    Globals.CheckConditions(token.conditions);
                    token.lines = result.LINES;
                    // Rewards are precompiled at load, including the conversation ids that option
                    // tokens use as jump targets.
                    token.rewards = Globals.CleanData(result.REWARDS);
                    Globals.PrecompileRewards(token.rewards);
                    // When the sheet has no string IDs, one empty ID is created per line, so
                    // stringID stays as long as lines and indexing by line number works.
                    token.stringID = result.STRING_ID.Count != 0 ? result.STRING_ID : Enumerable.Repeat(string.Empty, result.LINES.Count).ToList();
                    tokens.Add(token);
                }

                // add last conversation from xls
                if (tokens != null) {
                    conversations[currentConversation] = tokens;
                }
            }
        }

        // If a radio call was marked as running, its animation is stopped once loading finishes.
        if(RadioStarted) {
            Globals.StopRadioAnim();
        }

        Debug.LogFormat("[Conversations] {0} coversations loaded", conversations.Count);
    }

#endregion
}
