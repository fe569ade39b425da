using System;
using System.Collections;
using System.Collections.Generic;

namespace TelteVel.Interface
{
    /// <summary>
    /// Contains methods to manage user's game saves.
	/// This interface is implemented for each platform
    /// </summary>
    public interface IGameSavesInterface : IGamingPlatformSystem
    {
        //
        // Events:
        //

        /// <summary>
        /// Delegate to call when a save error occurs.
        /// The first parameter is a description string.
        /// </summary>
        event Action< string > ErrorCallback;

        /// <summary>
        /// Delegate to call when the game should create a new save.
        /// </summary>
        event Action CreateNewGameSaveRequest;

        /// <summary>
        /// Delegate to call when the list of game saves descriptions is loaded.
        /// </summary>
        event Action< System.Collections.Generic.List< GameSaveDescription > > GameSavesDescriptionsLoaded;
        
        /// <summary>
        /// Unlike the delete and save events, this carries no success flag or message, only the
        /// GameSave.
        /// </summary>
        event Action<GameSave> LoadGameSaveResult;

        /// <summary>
        /// This event informs about result of deleting save file
        /// </summary>
        event Action<bool, string> DeleteGameSaveResult;
        
        /// <summary>
        /// This event informs about result of saving result
        /// </summary>
        event Action<bool, string> SaveGameResult;

        /// <summary>
        /// Gets the value indicating whether or not the implementation has been initialized.
        /// </summary>
        bool Initialized
        {
            // If one class implements this and IGamingPlatformInterface, a single public
            // Initialized property satisfies both unless implemented explicitly.
            get;
        }

        /// <summary>
        /// Gets the value indicating whether or not the implementation is currently synchronizing a save with the cloud.
        /// </summary>
        bool Synchronizing
        {
            // Get-only; callers can poll it to see whether a cloud save is still in progress
            // before starting another.
            get;
        }
        
        /// <summary>
        /// Requests the list of game saves descriptions.
        /// </summary>
        void RequestForGameSavesDescriptions();

        /// <summary>
        /// Saves a GameSave object to the cloud.
        /// </summary>
        /// <param name="gameSave">Object to save in cloud.</param>
        void SaveGame( GameSave gameSave );

        /// <summary>
        /// Loads a game save with the given title from the cloud.
        /// </summary>
        /// <param name="title">Title of the game save to load.</param>
        void LoadGame( string title );

        /// <summary>
        /// Deletes the game save with the given title.
        /// </summary>
        /// <param name="title">Title of the game save to delete.</param>
        void DeleteSavedGame( string title );

        /// <summary>
        /// Displays the native game saves UI.
        /// </summary>
        /// <param name="savesCount">Number of saves to display in UI.</param>
        void ShowNativeGameSavesUi( int savesCount );
        
        /// <summary>
        /// Coroutine form of SaveGame, returning IEnumerator so Unity's StartCoroutine can run it
        /// across frames.
        /// </summary>
        IEnumerator SaveGameCoroutine( GameSave gameSave );
    }
}
