/*
 * Runs saved-game requests against the GooglePlaySavedGamesManager plugin as a serial queue.
 * LoadGame, DeleteSavedGame and SaveGame enqueue GPQueueElement actions. UpdateCoroutine, started
 * by Initialize on the GamingPlatformManager object, takes the next action when idle, calls Act,
 * and waits until a plugin event handler adds a result entry of the same type to the callbacks
 * list. BreakActsWhichAreTooLong injects a failure entry when an action stays current too long,
 * and a conflict fails the running action and queues a Resolve. Progress goes to MainMenu on each
 * enqueue and dequeue, and requests made before Initialize are only logged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelteVel.Interface;
using TelteVel.Utils;
using System.Collections;

namespace TelteVel.Implementations.GooglePlay
{
	class GooglePlayGameSaves : IGameSavesInterface, IGamingPlatformSystem
	{
		public event Action<string> ErrorCallback;
		public event System.Action CreateNewGameSaveRequest;
		public event System.Action<List<GameSaveDescription>> GameSavesDescriptionsLoaded;
		public event System.Action<GameSave> LoadGameSaveResult;
		public event System.Action<bool, string> DeleteGameSaveResult;
		public event System.Action<bool, string> SaveGameResult;
        /// <summary>
        /// Shared by all instances; set by OnActionConflict and read by the Resolve action and
        /// OnActionGameSaveLoaded. It is not cleared after a resolve, and a newer conflict
        /// overwrites it before an earlier queued Resolve runs.
        /// </summary>
        private static GP_SnapshotConflict lastConflict = null;

        public bool Initialized { get; private set; }

        /// <summary>
        /// One type serves two roles: queued actions use param, arg, retryCounter and done, while
        /// result entries in callbacks use type, success and done.
        /// </summary>
        internal class GPQueueElement
        {
            /// <summary>
            /// Holds the type of the most recently started action; OnActionConflict uses it to fail
            /// whatever was running when the conflict arrived.
            /// </summary>
            public static QueueOperationType LastActType;
            internal QueueOperationType type;
            internal string param;
            internal object arg;
            /// <summary>
            /// With the default of 0, a failed result ends the action instead of calling Act again.
            /// </summary>
            internal int retryCounter = 0;
            /// <summary>
            /// On an action it is set once Act has run; on a result entry it marks the entry as
            /// consumed so UpdateCoroutine removes it.
            /// </summary>
            internal bool done;
            internal bool success;
            public void Act()
            {
             
                Debug.Log("GPSaves: Act " + type.ToString() + " " + param);

                LastActType = type;
                switch (type)
                {
                    case QueueOperationType.Delete:
                        SA.Common.Pattern.Singleton<GooglePlaySavedGamesManager>.Instance.DeleteSpanshotByName(param);
                        break;
                    case QueueOperationType.Add:
                        GameSave gameSave = (GameSave)arg;
                        // The cover image passed is an empty 0x0 texture, and the title comes from
                        // arg; param holds the title only for logging.
                        SA.Common.Pattern.Singleton<GooglePlaySavedGamesManager>.Instance.CreateNewSnapshot(
							gameSave.SaveDescription.Title, 
							gameSave.SaveDescription.TextDescription, 
							new Texture2D(0,0), 
							gameSave.Data, 
							gameSave.SaveDescription.TotalPlayedTime);
						
                        break;
                    case QueueOperationType.Load:
                        SA.Common.Pattern.Singleton<GooglePlaySavedGamesManager>.Instance.LoadSpanshotByName(param);
                        break;
                    case QueueOperationType.Resolve:
                        // With no stored conflict nothing is called, but the action is still
                        // marked done and then waits for a Resolve result or the timeout.
                        if(lastConflict != null)
                        {
                            // Keeps the snapshot with the later LastModifiedTimestamp: 200 against
                            // 150 keeps Snapshot, while a tie keeps ConflictingSnapshot.
                            if (lastConflict.Snapshot.meta.LastModifiedTimestamp > lastConflict.ConflictingSnapshot.meta.LastModifiedTimestamp)
                            {
                                lastConflict.Resolve(lastConflict.Snapshot);
                            }
                            else
                            {
                                lastConflict.Resolve(lastConflict.ConflictingSnapshot);
                            }
                        }
                        break;
                    default:
                        break;
                }
                done = true;
            }

            /// <summary>
            /// Matches on type only; results of that type left from earlier requests are dropped
            /// when the action is dequeued.
            /// </summary>
            public bool CheckEnd(QueueOperationType type)
            {
                return type == this.type;
            }
        }
        internal enum QueueOperationType
        {
            Delete, Add, Load, Resolve
        }
        private int SyncTestCount = 0;
        /// <summary>
        /// Each read increments a counter and logs the queue length once every 1000 reads. It tests
        /// only the queue, so it is already false while the last dequeued action still waits for
        /// its result.
        /// </summary>
        public bool Synchronizing 
        { 
            get 
            {
                SyncTestCount++;
                if (SyncTestCount >= 1000)
                {
                    SyncTestCount = 0;
                    UnityEngine.Debug.Log("Synchronizg " + actions.Count.ToString() + " actions.");
                }
                return actions.Count > 0;
            } 
        }
        private Queue<GPQueueElement> actions = new Queue<GPQueueElement>();
        /// <summary>
        /// Result entries added by the plugin event handlers and the timeout coroutine, consumed by
        /// UpdateCoroutine.
        /// </summary>
        private List<GPQueueElement> callbacks = new List<GPQueueElement>();
        /// <summary>
        /// Seconds between timeout checks, and the number of seconds an action may stay current
        /// before a failure is injected; see BreakActsWhichAreTooLong for the resulting delay.
        /// </summary>
        private float CoroutineRepeatTime = 1;
        private float AwaitTime = 5;
        /// <summary>
        /// Progress counters shown through MainMenu; both only increase in this class, so they are
        /// not per-batch counts.
        /// </summary>
        public int OperationsToDo = 0;
        public int OperationsDone = 0;
        private void EnqueueWithCounter(GPQueueElement element)
        {
            actions.Enqueue(element);
            OperationsToDo += 1;
            MainMenu.Instance.UpdateSynchronizeText(OperationsDone, OperationsToDo);
        }
        /// <summary>
        /// Counts an operation as done when it leaves the queue, not when it finishes; callers must
        /// check that the queue is not empty, because Queue.Dequeue throws on an empty queue.
        /// </summary>
        private GPQueueElement DequeueWithCounter()
        {
            OperationsDone += 1;
            MainMenu.Instance.UpdateSynchronizeText(OperationsDone, OperationsToDo);
            return actions.Dequeue();
        }
        /// <summary>
        /// Both coroutines run on the GamingPlatformManager object; calling this again would
        /// subscribe the handlers and start both loops a second time.
        /// </summary>
        public void Initialize()
        {
			Initialized = true;
			RegisterCallbacks();
            GamingPlatformManager.StartChildCoroutine(UpdateCoroutine());
            GamingPlatformManager.StartChildCoroutine(BreakActsWhichAreTooLong());
        }
        /// <summary>
        /// The action in progress, or null while idle; previousCurrentAction and _time are used
        /// only by the timeout loop.
        /// </summary>
        GPQueueElement currentAction;
        GPQueueElement previousCurrentAction;
        float _time = 0;
        /// <summary>
        /// Polls once per CoroutineRepeatTime. An action is timed from the first poll that sees it:
        /// that poll sets _time to 0 and each later poll adds 1, so with values 1 and 5 the failure
        /// entry is added on the sixth later poll, roughly 6 to 8 seconds after the action became
        /// current. The timer is tied to the object, so a retried action keeps counting, and after
        /// a timeout the count restarts from 0 and fires again every 6 polls while the action stays
        /// current.
        /// </summary>
        private IEnumerator BreakActsWhichAreTooLong()
        {
            while (true)
            {
                if(currentAction == null)
                {
                    // An idle pass waits twice, here and again at the end of the loop.
                    _time = 0;
                    yield return new WaitForSeconds(CoroutineRepeatTime);
                }
                else if (previousCurrentAction != currentAction)
                {
                    _time = 0;
                    previousCurrentAction = currentAction;
                }
                else
                {
                    _time += CoroutineRepeatTime;
                }
                if(_time > AwaitTime)
                {
                    _time = 0;
                    // The injected entry matches any action of this type, because CheckEnd
                    // compares types only; if the action already finished, the entry waits until
                    // the next action of that type is dequeued, which drops it.
                    callbacks.Add(new GPQueueElement()
                    {
                        type = currentAction.type,
                        success = false
                    });
                    // A timed-out load or resolve also clears the save manager's loading flag.
                    if (currentAction.type == QueueOperationType.Load || currentAction.type == QueueOperationType.Resolve)
                        InGameSaveManager.loadingSave = false;
                }
				yield return new WaitForSeconds(CoroutineRepeatTime);
            }
        }

		/// <summary>
		/// Only detaches the plugin handlers; both coroutines keep running on the manager object.
		/// </summary>
		public void Shutdown()
		{
			UnregisterCallbacks();
		}

        /// <summary>
        /// Runs every frame: it starts the next queued action when idle, then consumes the first
        /// matching callback entry. Unmatched entries stay in the list until the next action of that
        /// type is dequeued, which drops them.
        /// </summary>
        private IEnumerator UpdateCoroutine()
        {
            while (true)
            {
                if (currentAction == null && actions.Count > 0)
                {
                    Debug.Log("UpdateCoroutine removed action and set currentAction");
                    currentAction = DequeueWithCounter();
                    // Drops leftover results of this type, such as a late reply to a timed-out
                    // action, so only replies that arrive after this point can end the new action.
                    callbacks.RemoveAll((c) => { return c.type == currentAction.type; });
                }
                if (currentAction != null)
                {
                    // Act runs on the same frame the action is dequeued, and runs again only after
                    // a retry clears done.
                    if (!currentAction.done)
                        currentAction.Act();
                    else
                    {
                        // Entries are checked in arrival order, and at most one is consumed per
                        // frame because of the break below.
                        foreach (GPQueueElement elem in callbacks)
                        {
                            if (currentAction.CheckEnd(elem.type))
                            {
                                elem.done = true;
                                if (elem.success)
                                {
                                    Debug.Log("GPSaves: End (Success)" + currentAction.type.ToString() + " " + currentAction.param);
                                    currentAction = null;
                                }
                                else
                                {
                                    if (currentAction.retryCounter > 0)
                                    {
                                        Debug.Log("GPSaves: End (Fail - Retry)" + currentAction.type.ToString() + " " + currentAction.param);
                                        currentAction.retryCounter -= 1;
                                        // Clearing done makes the next frame call Act again for
                                        // the same action.
                                        currentAction.done = false;
                                    }
                                    else
                                    {
                                        Debug.Log("GPSaves: End (fail)" + currentAction.type.ToString() + " " + currentAction.param);
                                        currentAction = null;
                                    }
                                }
                                break;
                            }
                        }
                        // Removes consumed entries; others stay until an action of their type is
                        // dequeued.
                        callbacks.RemoveAll((c) => { return c.done;});
                    }
                }
                yield return null;
            }

        }

		public void FixedUpdate()
		{
			//do nothing
		}

		
		#region Implementation of IGameSavesInterface

		/// <summary>
		/// Goes straight to the plugin, not through the action queue.
		/// </summary>
		public void ShowNativeGameSavesUi(int savesCount)
		{
			if (Initialized)
			{
				SA.Common.Pattern.Singleton<GooglePlaySavedGamesManager>.Instance.ShowSavedGamesUI("Game saves", savesCount, true, true);
			}
			else
			{
				Debug.Log("GPSaves: Game save module is not initialized! Function: ShowNativeGameSavesUi");
			}
		}

		/// <summary>
		/// Also bypasses the queue; the reply arrives through OnActionAvailableGameSavesLoaded.
		/// </summary>
		public void RequestForGameSavesDescriptions()
		{
			if (Initialized)
			{
				SA.Common.Pattern.Singleton<GooglePlaySavedGamesManager>.Instance.LoadAvailableSavedGames();
			}
			else
			{
				Debug.Log("GPSaves: Game save module is not initialized! Function: RequestForGameSavesDescriptions");
			}
		}

        public void SaveGame(GameSave gameSave)
        {
            if (Initialized)
            {
                // MakeNewGameSave queues the Add only at the end of the frame, so a LoadGame or
                // DeleteSavedGame called later in the same frame is queued ahead of it.
                GamingPlatformManager.StartChildCoroutine(MakeNewGameSave(gameSave));
            
            }
            else
            {
                Debug.Log("GPSaves: Game save module is not initialized! Function: SaveGame");
            }
        }
        /// <summary>
        /// Returns right after SaveGame, without waiting for the queueing or the save.
        /// </summary>
        public IEnumerator SaveGameCoroutine(GameSave gameSave)
        {
            SaveGame(gameSave);
            yield break;
        }
		private IEnumerator MakeNewGameSave(GameSave gameSave)
		{
		    yield return new WaitForEndOfFrame();
			Debug.Log("MakeNewGameSave added action");
			EnqueueWithCounter(new GPQueueElement()
			{
				type = QueueOperationType.Add,
				param = gameSave.SaveDescription.Title,
				arg = gameSave
			});
			
		}

		public void LoadGame(string title)
		{
			if (Initialized)
			{
				Debug.Log("LoadGame added action");
				EnqueueWithCounter(new GPQueueElement()
				{
					type = QueueOperationType.Load,
					param = title
				});
			}
			else
			{
				Debug.Log("GPSaves: Game save module is not initialized! Function: LoadGame");
			}
		}

		public void DeleteSavedGame(string title)
		{
			if (Initialized)
			{
				Debug.Log("DeleteSavedGame added action");
				EnqueueWithCounter(new GPQueueElement()
				{
					type = QueueOperationType.Delete,
					param = title
				});
			}
			else
			{
				Debug.Log("GPSaves: Game save module is not initialized! Function: DeleteSavedGame");
			}
		}

		#endregion // Implementation of IGameSavesInterface


		#region Callbacks

		private void RegisterCallbacks()
		{
			GooglePlaySavedGamesManager.ActionAvailableGameSavesLoaded += OnActionAvailableGameSavesLoaded;
			GooglePlaySavedGamesManager.ActionGameSaveLoaded += OnActionGameSaveLoaded;
			GooglePlaySavedGamesManager.ActionGameSaveRemoved += OnActionGameSaveRemoved;
			GooglePlaySavedGamesManager.ActionConflict += OnActionConflict;
			GooglePlaySavedGamesManager.ActionGameSaveResult += OnActionGameSaveResult;
			GooglePlaySavedGamesManager.ActionNewGameSaveRequest += OnActionNewGameSaveRequest;
		}

		private void UnregisterCallbacks()
		{
			GooglePlaySavedGamesManager.ActionAvailableGameSavesLoaded -= OnActionAvailableGameSavesLoaded;
			GooglePlaySavedGamesManager.ActionGameSaveLoaded -= OnActionGameSaveLoaded;
			GooglePlaySavedGamesManager.ActionGameSaveRemoved -= OnActionGameSaveRemoved;
			GooglePlaySavedGamesManager.ActionConflict -= OnActionConflict;
			GooglePlaySavedGamesManager.ActionGameSaveResult -= OnActionGameSaveResult;
			GooglePlaySavedGamesManager.ActionNewGameSaveRequest -= OnActionNewGameSaveRequest;
		}

		private void OnActionAvailableGameSavesLoaded(GooglePlayResult result)
		{
			if (result.IsSucceeded)
			{
				Debug.Log("GPSaves: Game saves description are loaded correctly.");
			}
			else
			{
				Debug.Log(string.Format("GPSaves: Game saves description cannot be loaded. {0}", result.Message));
			}

			// Descriptions are built only when there is a subscriber, and they are delivered after
			// a failed load too.
			if (GameSavesDescriptionsLoaded != null)
			{
				List<GameSaveDescription> gameSavesDescriptions = GetGameSavesDescriptions();

				GameSavesDescriptionsLoaded(gameSavesDescriptions);
			}
		}

		private void OnActionNewGameSaveRequest()
		{
			// Counts as a successful Add, so a running Add ends when the plugin raises this
			// request even before its save result; that later result entry waits and is dropped
			// when the next Add is dequeued.
			callbacks.Add(new GPQueueElement() { type = QueueOperationType.Add, success = true });
			if (CreateNewGameSaveRequest != null)
			{
				CreateNewGameSaveRequest();
			}
		}

		private void OnActionGameSaveResult(GP_SpanshotLoadResult result)
		{
			// Ends a running Add with the reported outcome; SaveGameResult is raised whether or
			// not an Add is running.
			callbacks.Add(new GPQueueElement() { type = QueueOperationType.Add, success = result.IsSucceeded });
			if (result.IsSucceeded)
			{
				Debug.Log(string.Format("GPSaves: Game save: {0} is saved correctly.", result.Snapshot.meta.Title));

				if (SaveGameResult != null)
				{
					SaveGameResult(true, string.Empty);
				}
			}
			else
			{
				Debug.Log(string.Format("GPSaves: Game cannot be saved. {0}", result.Message));

				if (SaveGameResult != null)
				{
					SaveGameResult(false, result.Message);
				}
			}
		}

		private void OnActionConflict(GP_SnapshotConflict conflict)
		{
			Debug.Log("GPSaves: Game save conflict at '" + conflict.Snapshot.meta.Title + "' with '" + conflict.ConflictingSnapshot.meta.Title);
			Debug.Log("GPSaves: Snapshot '" + conflict.Snapshot.meta.LastModifiedTimestamp + "' Conflicting '" + conflict.ConflictingSnapshot.meta.LastModifiedTimestamp);
			// Fails the action of the last started type, which with retryCounter 0 ends it. The
			// conflict is then stored and a Resolve is queued behind any actions already waiting.
			callbacks.Add(new GPQueueElement() { type = GPQueueElement.LastActType, success = false});
			lastConflict = conflict;
			EnqueueWithCounter(new GPQueueElement()
			{
				type = QueueOperationType.Resolve,
			});
			// Subscribers receive the snapshot's title rather than an error message.
			if (ErrorCallback != null)
				ErrorCallback (conflict.Snapshot.meta.Title);
		}
        private void OnActionGameSaveRemoved (GP_DeleteSnapshotResult result)
		{
			callbacks.Add(new GPQueueElement() { type = QueueOperationType.Delete, success = result.IsSucceeded });
			if (result.IsSucceeded)
			{
				Debug.Log("GPSaves: Game save '" + result.SnapshotId + "' is deleted correctly.");

				if (DeleteGameSaveResult != null)
				{
					DeleteGameSaveResult(true, string.Empty);
				}
			}
			else
			{
				Debug.Log(string.Format("GPSaves: Game save cannot be deleted. {0}", result.Message));

				if (DeleteGameSaveResult != null)
				{
					DeleteGameSaveResult(false, result.Message);
				}
			}
		}

		/// <summary>
		/// A load whose title matches the stored conflict is reported as a Resolve result only while
		/// a Resolve action is running; other loads of that title are reported as Load results.
		/// </summary>
		private void OnActionGameSaveLoaded (GP_SpanshotLoadResult result)
		{
            if (lastConflict != null && currentAction != null && currentAction.type == QueueOperationType.Resolve && lastConflict.Snapshot.meta.Title == result.Snapshot.meta.Title)
            {
                callbacks.Add(new GPQueueElement() { type = QueueOperationType.Resolve, success = result.IsSucceeded });
            }
			else
			{
				callbacks.Add(new GPQueueElement() { type = QueueOperationType.Load, success = result.IsSucceeded });
			}
            // LoadGameSaveResult fires in both the Load and the Resolve case, with a translated
            // copy on success and null on failure.
            if (result.IsSucceeded )
			{
				Debug.Log("GPSaves: Game save is correct loaded.");

				if (LoadGameSaveResult != null)
				{
					GameSave gameSave = TranslateSnaphotToGameSave(result.Snapshot);
					LoadGameSaveResult(gameSave);
				}
			}
			else
			{
				Debug.Log("GPSaves: Game save cannot be loaded.");

				if (LoadGameSaveResult != null)
				{
					LoadGameSaveResult(null);
				}
			}
		}

		/// <summary>
		/// The bytes are cloned, so the GameSave does not share the snapshot's array.
		/// </summary>
		private GameSave TranslateSnaphotToGameSave(GP_Snapshot snapshot)
		{
			GameSave gameSave = new GameSave
									{
										SaveDescription = TranslateSnapshotMetaToGameSaveDescription(snapshot.meta),
										Data = snapshot.bytes.Clone() as byte[]
									};

			return gameSave;
		}

		/// <summary>
		/// Reads the plugin's AvailableGameSaves as they are at call time.
		/// </summary>
		private List<GameSaveDescription> GetGameSavesDescriptions()
		{
			List<GameSaveDescription> returnedGameSavesDescription = new List<GameSaveDescription>();


			foreach (GP_SnapshotMeta snapshotMeta in SA.Common.Pattern.Singleton<GooglePlaySavedGamesManager>.Instance.AvailableGameSaves)
			{
				GameSaveDescription gameSaveDescription = TranslateSnapshotMetaToGameSaveDescription(snapshotMeta);
				returnedGameSavesDescription.Add(gameSaveDescription);
			}

			return returnedGameSavesDescription;
		}

		private GameSaveDescription TranslateSnapshotMetaToGameSaveDescription(GP_SnapshotMeta snapshotMeta)
		{
			GameSaveDescription gameSaveDescription = new GameSaveDescription
														  {
															  Title = snapshotMeta.Title,
															  TextDescription = snapshotMeta.Description,
															  CoverImageUrl = snapshotMeta.CoverImageUrl,
															  LastModifiedTimestamp = snapshotMeta.LastModifiedTimestamp,
															  TotalPlayedTime = snapshotMeta.TotalPlayedTime,

														  };

			return gameSaveDescription;
		}

		private void ReportError(string errorMessage)
		{
			if (ErrorCallback != null)
			{
				ErrorCallback(errorMessage);
			}

			GamingPlatformLogger.LogError(errorMessage);
		}

		#endregion
	}
}
