/*
 * Keeps the player's preferences in a serializable SavedData object and exposes each one through a
 * property that reads and writes it. All preference setters except Sensitivity raise
 * OnSettingsChanged after storing the value. Awake loads the XML file from the save path, then
 * saves at once. If the file is missing or cannot be read, the defaults declared in SavedData are
 * kept.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Zenmetor.Services;
using UnityEngine;

public class Settings : MonoBehaviourAndLog
{
    /// <summary>
    /// The serialized form written to the settings file. Field initializers supply the defaults for
    /// a first run or a failed load.
    /// </summary>
    [Serializable]
    public class SavedData
    {
        public float Sensitivity = 1f;

        public bool MiniZombieControls;

        public bool MeleeButton;

        public float SoundVolume = 1f;

        public float MusicVolume = 1f;

        public bool Notifications = true;

        public bool UselessSwipe;

        public bool InvertYAxis;
    }

    /// <summary>
    /// These fields are not part of SavedData, so they are neither loaded nor saved.
    /// </summary>
    public bool InvulnerablePlayer;

    public bool InvulnerableSurvivor;

    public int ZombieSkinQuality;

    public bool ZombieAnimations = true;

    public bool ZombieRender = true;

    public bool ZombieUpdate = true;

    public float Sensitivity
    {
        get { return _data.Sensitivity; }
        // Unlike the other setters, this one does not raise OnSettingsChanged.
        set { _data.Sensitivity = value; }
    }

    public bool MiniZombieControls
    {
        get { return _data.MiniZombieControls; }
        set { _data.MiniZombieControls = value; OnSettingsChanged(); }
    }

    public bool MeleeButton
    {
        get { return _data.MeleeButton; }
        set { _data.MeleeButton = value; OnSettingsChanged(); }
    }

    public float SoundVolume
    {
        get { return _data.SoundVolume; }
        set { _data.SoundVolume = value; OnSettingsChanged(); }
    }

    public float MusicVolume
    {
        get { return _data.MusicVolume; }
        set { _data.MusicVolume = value; OnSettingsChanged(); }
    }


    public bool Notifications
    {
        get { return _data.Notifications; }
        set { _data.Notifications = value; OnSettingsChanged(); }
    }

    public bool UselessSwipe
    {
        get { return _data.UselessSwipe; }
        set { _data.UselessSwipe = value; OnSettingsChanged(); }
    }

    public bool InvertYAxis
    {
        get { return _data.InvertYAxis; }
        set { _data.InvertYAxis = value; OnSettingsChanged(); }
    }

    /// <summary>
    /// Starts as an empty delegate, so setters can invoke it before anyone subscribes.
    /// </summary>
    public Action OnSettingsChanged = () => { };

    /// <summary>
    /// Maps the stored value so that 1 gives 1, values above 1 grow four times as fast, and values
    /// below 1 give the reciprocal of the mirrored value. For example, 1.5 gives 1 + 0.5 * 4 = 3,
    /// and 0.5 gives 1 / (1 + 0.5 * 4) = 1/3.
    /// </summary>
    public float GetCameraSensitivity()
    {
        var s = _data.Sensitivity;
        return s > 1f ? 1f + ((s - 1f) * 4) : 1f / (1f + ((1f - s) * 4));
    }

    private SavedData _data = new SavedData();

    private string SaveDataPath
    {
        get
        {
            return Path.Combine(GameInfo.SaveDataPath, Const.SettingsFileName);
        }
    }

    public static UnityEngine.Object saveLock = new UnityEngine.Object();

    void Load()
    {
        try
        {
            var p = SaveDataPath;

            if (!File.Exists(p))
            {
                return;
            }

            // Any exception while reading is swallowed, so _data keeps its previous contents.
            _data = (SavedData)StorageManager.ReadXmlFromLocation(p, _data.GetType());

        }
        catch (Exception)
        {
        }
    }

    public void Save()
    {
        var p = SaveDataPath;
        // saveLock is static, so concurrent saves from any Settings instance are serialized.
        lock (saveLock)
        {
            StorageManager.WriteXmlToLocation(p, p, _data);
        }
        AJavaTools.Backup.DataChanged();
    }

    void Awake()
    {
        LogTo("Other.Settings");
        Load();
        // Saving right after loading writes the file even when none existed yet.
        Save();
    }
}
