using System;
using System.IO;
using UnityEngine;
using LaceworkMD;

/// <summary>
/// A wrapper class around the generic cloud storage system that allows easy storage and retrieval of 
/// text and binary data.
/// </summary>
public class ICloud
{
	// The delegate type to define when the callback device in invoked
	public delegate void OnLoadCompleteDelegate(string filename, byte[] data);
	public delegate void OnSaveCompleteDelegate(string filename, bool success);
	public delegate void OnRemoteFileFindCompleteDelegate(string filename, string remotePath, bool success);
		
	public bool IsSupported { get; private set; }

	public bool IsAvailable { get; private set; }
	
	private const float MAX_LOAD_TIME = 30; // in seconds
	
	private OnSaveCompleteDelegate _onSaveCompleteDelegate; 
	private OnLoadCompleteDelegate _onLoadCompleteDelegate;
	private OnRemoteFileFindCompleteDelegate  _onRemoveFileFindCompleteDelegate;
	
	private string _localFindFilename = string.Empty;
	private string _localSaveFilename = string.Empty;
	private bool _isSynchronizationInProgress = false;
	private int _loadGeneration = 0;
	
	private bool IsNetworkAvailable
	{
		get {
			return Application.internetReachability != NetworkReachability.NotReachable;
		}
	}
		
	public ICloud()
	{
		CheckICloudAvailableAndSupported();
	}
	
	
	#region -- Local Methods
	/// <summary>
	/// Reads the last space-separated word of the OS string as the version. If its major number
	/// will not parse, TryParse leaves 0, so the device counts as unsupported.
	/// </summary>
	private void CheckICloudAvailableAndSupported(){
		string[] splitVersion = SystemInfo.operatingSystem.Substring(SystemInfo.operatingSystem.LastIndexOf(' ') + 1).Split(new char[] { '.' });
		
		int iOSVersion = 4;
		int.TryParse(splitVersion[0], out iOSVersion);
		
		if (iOSVersion < 5)
		{
			IsAvailable = false;
			IsSupported = false;
			
		}
		else
		{
			// Availability is checked once here; IsAvailable is not refreshed later.
			FileManager.CheckCloudStorageAvailability();
			IsAvailable = FileManager.CloudStorageAvailable;
			IsSupported = true;
		}
		
		Debug.Log("CheckICloud(): " + iOSVersion + " CloudStorageAvailable: " + FileManager.CloudStorageAvailable);
	}

	/// <summary>
	/// Save copies the local auto-save file to its cloud path. A missing local file ends the save
	/// as failed.
	/// </summary>
	private void OnLocalFileLoadComplete(FileData result)
	{
		bool success = result.Data != null;
		Debug.Log("ICloud.OnLocalFileLoadComplete " + success);
		
		if (success)
		{
			FileManager.SaveFile(GetCloudPath(_localSaveFilename), result.Data, OnSaveComplete);
		}
		else
		{
			// Routing the failure through OnSaveComplete also clears the in-progress flag, so a
			// failed local read does not block later calls.
			OnSaveComplete(result);
		}
	}
	
	private void OnSaveComplete(FileData result)
	{
		bool success = result.Data != null;
		Debug.Log("ICloud.OnSaveComplete " + success);
		
		if (_onSaveCompleteDelegate != null)
		{
			_onSaveCompleteDelegate(_localSaveFilename, success);
		}
		
		// Cleared after the call so each save callback fires at most once.
		_onSaveCompleteDelegate = null;
		_isSynchronizationInProgress = false;
	}
	
	private string GetAutoSavePath(string filename){
		return System.IO.Path.Combine(StorageManager.PersistentDataPath, filename);
	}
	
	private string GetCloudPath(string filename){
		string localPath = GetAutoSavePath(filename);
		string cloudPath = FileManager.ConvertLocalPathToCloudPath(localPath);	
		return cloudPath;
	}
	
	private void OnFindRemoteFileComplete(FileData result)
	{
		string remotePath = string.Empty; 
		if (result.Exists){
			remotePath = result.Path; 
		}
		
		if (_onRemoveFileFindCompleteDelegate != null){
			_onRemoveFileFindCompleteDelegate(_localFindFilename, remotePath, result.Exists);
		}
	}
	
	
	/// <summary>
	/// A null result comes from the timer and is reported as no data. A load that finishes after
	/// the timer still calls back, but with the delegate already cleared.
	/// </summary>
	private void OnLoadComplete(FileData result){
		Debug.Log("ICloud.OnSaveFileFindComplete " + (result != null && result.Data != null));
		
		if (_onLoadCompleteDelegate != null)
		{
			_onLoadCompleteDelegate(_localSaveFilename, result != null ? result.Data : null);
		}
		
		_isSynchronizationInProgress = false;
		_onLoadCompleteDelegate = null;
		_loadGeneration++;
	}
	
	private void OnLoadTimerFinished(){
		OnLoadComplete(null);
	}
	
	private void OnSaveFileFindComplete(FileData result){
		Debug.Log("ICloud.OnSaveFileFindComplete " + result.Exists);
		
		if (result.Exists)
		{
			FileManager.LoadFile(result.Path, OnLoadComplete);
		}
		else
		{
			OnLoadComplete(result);
		}
	}
	#endregion
	
	/// <summary>
	/// Load the specified data from the cloud.
	/// </summary>
	/// <param name='filename'>
	/// The name of the file to load
	/// </param>
	/// <param name='callback'>
	/// The callback to receive when the file has been loaded
	/// </param>
	public void Load(string filename, OnLoadCompleteDelegate callback){
		
		// Only one load or save runs at a time; a refused call answers at once with null data
		// instead of queuing.
		if (!IsSupported || 
			!IsAvailable || 
			_isSynchronizationInProgress || 
			!IsNetworkAvailable)
		{
			if (callback != null){
				callback(filename, null);
			}
			
			return;
		}
		
		Debug.Log("ICloud.Load ");
		_isSynchronizationInProgress = true;
		_onLoadCompleteDelegate = callback;
		_localSaveFilename = filename;

		var tempTimer = new GameObject("TempTimer");
		// Ensures the load ends within 30 seconds even if the file manager never calls back.
		int loadGeneration = _loadGeneration;
		tempTimer.AddComponent<MiniScript>().Charge(MAX_LOAD_TIME, null, null, null, s => { if (loadGeneration == _loadGeneration) OnLoadTimerFinished(); });
		
		FileManager.FindFilePathInCloud(_localSaveFilename,
									    OnSaveFileFindComplete);
	}
	
	/// <summary>
	/// Save the specfied data to the cloud.
	/// </summary>
	/// <param name='filename'>
	/// The name of the file to save. Note that this will converted to a path when Save is called
	/// </param>
	/// <param name='callback'>
	/// The callback to receive when the file has been saved
	/// </param>
	public void Save(string filename, OnSaveCompleteDelegate callback){
		
		if (!IsSupported || 
			!IsAvailable || 
			_isSynchronizationInProgress || 
			!IsNetworkAvailable)
		{
			if (callback != null){
				callback(filename, false);
			}
			
			return;
		}
		
		Debug.Log("ICloud.Save - start");
		
		_isSynchronizationInProgress = true;
		_onSaveCompleteDelegate = callback;
		_localSaveFilename = filename;
		
		string path = GetAutoSavePath(_localSaveFilename);
		FileManager.LoadFile(path, OnLocalFileLoadComplete);
	}
	
	/// <summary>
	/// Not guarded by the in-progress flag, so it may run alongside a load or save; a second call
	/// before the first finishes replaces the stored filename and callback.
	/// </summary>
	public void CheckForRemoteFileExists(string filename, OnRemoteFileFindCompleteDelegate callback){
		if (!IsSupported || 
			!IsAvailable || 
			!IsNetworkAvailable)
		{
			if (callback != null){
				callback(filename, null, false);
			}
			
			return;
		}
		
		_localFindFilename = filename;
		_onRemoveFileFindCompleteDelegate = callback;
		FileManager.FindFilePathInCloud(filename, OnFindRemoteFileComplete);
	}
}
