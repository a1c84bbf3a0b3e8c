/*
 * Starts and re-checks the asset bundle download for a list of URLs set by Init, keeping all state
 * in static fields. Start kicks off the download and stores the returned index, CheckForUpdate
 * later asks that index for updates, and the state property merges both results into one value.
 * CheckForUpdate does nothing until Start has run, and m_time stamps the last Start or check so
 * repeat checks wait TimeInterval seconds.
 */
using System;
using UnityEngine;

using Zenmetor.AssetBundles;

public class AutomaticUpdatesScheduler
{
    public enum State
    {
        Unknown     = 0,
        InProgress  = 1,
        UpToDate    = 2,
        Outdated    = 3,
        Unreachable = 4
    }

    private class Logger : LoggerSingleton< Logger >
    {
        public Logger()
        {
            SetLoggerName("App.AutomaticUpdatesScheduler");
        }
    }

    /// <summary>
    /// Seconds between update checks; 5 * 60 gives 300.
    /// </summary>
    private static int        m_timeInterval = 5 * 60;
    private static DateTime   m_time         = DateTime.UtcNow;
    private static string[]   m_urls         = null;
    private static IndexInfo  m_indexInfo    = null;
    private static UpdateInfo m_updateInfo   = null;

    /// <summary>
    /// An in-progress download or update check on either object wins; otherwise a finished update
    /// check outranks the index result, and Unknown is returned when neither exists or its state
    /// has no mapping here.
    /// </summary>
    public static State state
    {
        get
        {
            State state = State.Unknown;

            if ( ( m_updateInfo  != null ) && ( m_updateInfo.state  == UpdateInfo.State.InProgress ) ||
                 ( m_indexInfo != null ) && ( m_indexInfo.state == IndexInfo .State.InProgress )    )
            {
                state = State.InProgress;
            }
            else if ( m_updateInfo != null )
            {
                switch ( m_updateInfo.state )
                {
                    case UpdateInfo.State.UpToDate:    state = State.UpToDate;    break;
                    case UpdateInfo.State.Outdated:    state = State.Outdated;    break;
                    case UpdateInfo.State.Unreachable: state = State.Unreachable; break;
                }
            }
            else if ( m_indexInfo != null )
            {
                switch ( m_indexInfo.state )
                {
                    case IndexInfo.State.Succeeded:  state = State.UpToDate;    break;
                    case IndexInfo.State.Failed:     state = State.Unreachable; break;
                }
            }

            return state;
        }
    }

    public static int ThreadCount
    {
        get { return Zenmetor.AssetBundles.DownloadManager.ThreadCount;  }
        set { Zenmetor.AssetBundles.DownloadManager.ThreadCount = value; }
    }

    public static int TimeInterval
    {
        get { return m_timeInterval;  }
        set { m_timeInterval = value; }
    }

    public static IndexInfo AssetBundlesIndexInfo
    {
        get { return m_indexInfo; }
    }

    public static void Init( params string[] urls )
    {
        m_urls = urls;
    }

    /// <summary>
    /// Init should have set m_urls first; returns false without restarting while work is still in
    /// progress.
    /// </summary>
    public static bool Start()
    {
        bool result = false;

        if ( state != State.InProgress )
        {
            m_indexInfo = AssetBundles.DownloadAll( m_urls );
            m_time      = DateTime.UtcNow;
            result      = true;
        }

        return result;
    }

    /// <summary>
    /// Example: last stamp at t and TimeInterval 300, so a new check starts once now passes t +
    /// 300, or at once if the last result was Unreachable.
    /// </summary>
    public static void CheckForUpdate()
    {
        if ( m_indexInfo != null )
        {
            DateTime time = m_time;

            time = time.AddSeconds( (double) TimeInterval );

            if ( ( state == State.Unreachable ) || ( time.Ticks < DateTime.UtcNow.Ticks ) )
            {
                if ( state != State.InProgress )
                {
                    m_updateInfo = m_indexInfo.CheckForUpdates();
                    m_time       = DateTime.UtcNow;
                }
            }
        }
    }
}
