/*
 * Keeps the open windows and popups as a stack in _listWindows, giving each a depth that starts at
 * -1 and drops by 0.5 per entry, and moves one large box collider to the top entry's depth.
 * CreateWindow closes everything before showing a single window, while CreatePopup stacks onto
 * what is open. CreatePopup refuses a name already present and, in its PopupInfo form, queues
 * popups once the -10 depth limit would be passed. Closing starts a dismiss transition whose
 * delegate destroys the object and creates the oldest queued popup. The top entry is mirrored in
 * the static _window and _windowPanel fields.
 */
using UnityEngine;
using System.Collections.Generic;

public class WindowManager : UIPanelManager
{

    /// <summary>
    /// Per open entry: its instance, the name used for duplicate checks, its panel if any, and the
    /// depth assigned by ReorderWindows.
    /// </summary>
    [System.Serializable]
    public struct WindowData
    {
        public GameObject WindowObject;
        public string Name;
        public UIPanel Panel;
        public float Z;
    }

    /// <summary>
    /// Entries are placed from _minRange toward _maxRange in steps of _offsetZ, which gives at most
    /// 19 depths (-1, -1.5, ... -10).
    /// </summary>
    private float _maxRange = -10.0f;
    private float _minRange = -1.0f;
    private float _offsetZ = 0.5f;
    /// <summary>
    /// Depth of the top entry; the collider and the capacity check in CreatePopup read it.
    /// </summary>
    private float _currentZ;
    private BoxCollider _collider;
    private List<WindowData> _listWindows;
    /// <summary>
    /// These lists run in parallel: index i of _queueWindows pairs with index i of _listPopupInfo,
    /// so both are added to, removed from and cleared together.
    /// </summary>
    private List<GameObject> _queueWindows;
    private List<PopupInfo> _listPopupInfo;
    private static GameObject _window;
    private static UIPanel _windowPanel;
    
    public int OpenedWindowCount()
    {
        return _listWindows.Count;
    }

    public GameObject Window
    {
        get { return _window; }
    }

    public static UIPanel WindowPanel
    {
        get { return _windowPanel; }
    }
    
    private static WindowManager _instance;
    public static WindowManager Instance
    {
        get
        {
            // Unity's null test also covers a destroyed instance, in which case the scene is
            // searched again.
            if (_instance == null || !_instance)
                _instance = Util.FindObjectOfType<WindowManager>();

            return _instance;
        }
    }
    
    void Awake()
    {
        if (_instance == null || !_instance)
            _instance = Util.FindObjectOfType<WindowManager>();

        _currentZ = _minRange;

        _listWindows = new List<WindowData>();
        _queueWindows = new List<GameObject>();
        _listPopupInfo = new List<PopupInfo>();
        
        // Keeps this manager and its lists alive across scene loads.
        DontDestroyOnLoad(gameObject);
    }

	// Use this for initialization
	void Start () 
    {

    }
	
	// Update is called once per frame
	void Update () 
    {
	}

    private void SetTransitionZOrder(UIPanel panel, float posZ)
    {
        EZTransitionList transitionList = panel.Transitions;
        foreach (EZTransition transition in transitionList.list)
        {
            for (int i = 0; i < transition.animParams.GetLength(0); i++)
            {
                // Only translate transitions are changed. For modes other than FromTo, both
                // vectors get the window's depth so the move stays at that depth; for FromTo, only
                // the first vector's z is set to 0.
                if (transition.animationTypes[i] == EZAnimation.ANIM_TYPE.Translate || transition.animationTypes[i] == EZAnimation.ANIM_TYPE.TranslateScreen)
                {
                    if (transition.animParams[i].mode != EZAnimation.ANIM_MODE.FromTo)
                    {
                        transition.animParams[i].vec = new Vector3(transition.animParams[i].vec.x, transition.animParams[i].vec.y, posZ);
                        transition.animParams[i].vec2 = new Vector3(transition.animParams[i].vec2.x, transition.animParams[i].vec2.y, posZ);
                    }
                    else
                    {
                        transition.animParams[i].vec = new Vector3(transition.animParams[i].vec.x, transition.animParams[i].vec.y, 0);
                    }
                }
            }
        }
    }

    protected void ReorderWindows()
    {
        // Depths are reassigned from the bottom entry up; for example, three entries get -1, -1.5
        // and -2, and _currentZ ends at the last one.
        float z = _minRange;
        for (int i = 0; i < _listWindows.Count; i++)
        {
            Vector3 pos = _listWindows[i].WindowObject.transform.position;
            pos.z = z;
            _listWindows[i].WindowObject.transform.position = pos;
            // WindowData is a struct, so the list element is copied, changed and written back;
            // assigning _listWindows[i].Z directly would not compile.
            WindowData data = _listWindows[i];
            data.Z = z;
            _listWindows[i] = data;
            SetTransitionZOrder(_listWindows[i].Panel, _listWindows[i].Z);
            _currentZ = z;
            z -= _offsetZ;
        }
        UpdateColliderPosition();
    }

    protected void UpdateColliderPosition()
    {
        if (_collider == null)
        {
            // Created once on first use, with a 200 by 200 face and a depth of 0.01.
            gameObject.AddComponent<BoxCollider>();
            _collider = gameObject.GetComponent<BoxCollider>();
            _collider.size = new Vector3(200, 200, 0.01f);
            _collider.enabled = true;
            
        }
        
        _collider.enabled = true;
        // Offsetting the centre by 0.005 from the top depth places the 0.01-deep box between
        // _currentZ and _currentZ + 0.01 in this object's local space.
        _collider.center = new Vector3(0, 0 ,_currentZ + 0.005f);
    }

    public void DisableCollider()
    {
        if( _collider == null )
            _collider = gameObject.GetComponent<BoxCollider>();

        if( _collider != null )
            _collider.enabled = false;
    }
    
    public void CloseWindow()
    {
        if (_window == null)
            return;

        if (_windowPanel)
        {
            // While the top panel is still transitioning, the call is ignored and the stack is
            // left as it was.
            if (_windowPanel.IsTransitioning)
                return;
            _windowPanel.AddTempTransitionDelegate(DestroyWindowOnDismissDelegate);
            _windowPanel.StartTransition(SHOW_MODE.DismissForward);
        }
        else
        {
            Destroy(_window);
        }
        
        // The entry is removed right away, but an object with a panel is destroyed only when its
        // dismiss transition ends.
        _listWindows.RemoveAt(_listWindows.Count - 1);

        // The entry below becomes the top, and its stored depth moves the collider.
        if (_listWindows.Count > 0)
        {
            _window = _listWindows[_listWindows.Count-1].WindowObject;
            _windowPanel = _listWindows[_listWindows.Count - 1].Panel;
            _currentZ = _listWindows[_listWindows.Count - 1].Z;
            UpdateColliderPosition();
        }
        else
        {
            _window = null;
            _windowPanel = null;
            DisableCollider();
        }
    }

    public void DestroyWindowOnDismissDelegate(UIPanelBase panel)
    {
        Destroy(panel.gameObject);

        // Each destroyed panel lets the oldest queued popup in; objects without a panel are
        // destroyed directly and do not drain the queue.
        if (_queueWindows.Count > 0)
        {
            CreatePopup(_queueWindows[0], _listPopupInfo[0]);
            _queueWindows.RemoveAt(0);
            _listPopupInfo.RemoveAt(0);
        }
    }

    /// <summary>
    /// Same as the one-argument version, for the transition delegate form that also passes the
    /// transition.
    /// </summary>
    public void DestroyWindowOnDismissDelegate(UIPanelBase panel, EZTransition transition)
    {
        Destroy(panel.gameObject);

        if (_queueWindows.Count > 0)
        {
            CreatePopup(_queueWindows[0], _listPopupInfo[0]);
            _queueWindows.RemoveAt(0);
            _listPopupInfo.RemoveAt(0);
        }
    }

    public void CloseAllWindows()
    {
        // The queue is emptied first so the dismiss delegates started below find nothing to
        // create.
        _queueWindows.Clear();
        _listPopupInfo.Clear();
        
        // Walks from top to bottom; panels are destroyed only when their dismiss transition ends,
        // and other objects are destroyed at once.
        for (int i = _listWindows.Count - 1; i >= 0; i--)
        {
            if (_listWindows[i].Panel != null)
            {
                _listWindows[i].Panel.AddTempTransitionDelegate(DestroyWindowOnDismissDelegate);
                _listWindows[i].Panel.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
            }
            else
            {
                Destroy(_listWindows[i].WindowObject);
            }
            
        }

        DisableCollider();
        _listWindows.Clear();
        _window = null;
        _windowPanel = null;
    }

    public GameObject CreateWindow(GameObject windowPrefab)
    {
        WindowData data = new WindowData();

        // The new instance is made before CloseAllWindows, so it is not in the list being closed
        // and ends up as the only entry, at depth -1.
        data.WindowObject = Instantiate(windowPrefab) as GameObject;
        data.Name = data.WindowObject.name;
        data.Panel = data.WindowObject.GetComponent<UIPanel>();
        
        CloseAllWindows();

        _listWindows.Add(data);
        ReorderWindows();

        if (data.Panel != null)
        {
            data.Panel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
        }

        _window = data.WindowObject;
        _windowPanel = data.Panel;

        return data.WindowObject;        
    }

    public GameObject CreatePopup(GameObject windowPrefab, PopupInfo info)
    {
        // IsShowing is true when no entry has this name; a popup whose title is already open is
        // dropped, not queued.
        if (!IsShowing(info.Title))
            return null;
            
        // Capacity is checked against the current top depth; for example, with 19 entries
        // _currentZ is -10, -10.5 is below -10, and the popup is queued until a panel is
        // dismissed.
        if (_currentZ - _offsetZ < _maxRange)
        {
            QueuePopup(windowPrefab, info);
            return null;
        }

        WindowData data = new WindowData();

        data.WindowObject = Instantiate(windowPrefab) as GameObject;
        data.Name = info.Title;
        data.Panel = data.WindowObject.GetComponent<UIPanel>();


        _listWindows.Add(data);
        ReorderWindows();

        if (data.Panel != null)
        {
            data.Panel.BringIn();
        }

        _window = data.WindowObject;
        _windowPanel = data.Panel;

        // The prefab must carry a PopupControl, since SetInfo is called on it without a check.
        PopupControl control = _window.GetComponent<PopupControl>();
        control.SetInfo(info);

        return data.WindowObject;   
    }

    public GameObject CreatePopup(GameObject windowPrefab)
    {
        //Find if the window is already created
        if (!IsShowing(windowPrefab.name)) 
            return null;
        

        // When the stack is full, this overload returns null without queuing.
        if (_currentZ - _offsetZ < _maxRange)
        {
            return null;
        }

        WindowData data = new WindowData();
        
        data.WindowObject = Instantiate(windowPrefab) as GameObject;
        // Named after the prefab, so a second call with the same prefab is refused while the first
        // is open.
        data.Name = windowPrefab.name;
        data.Panel = data.WindowObject.GetComponent<UIPanel>();

        _listWindows.Add(data);
        ReorderWindows();

        if (data.Panel != null)
        {
            data.Panel.BringIn();
        }

        _window = data.WindowObject;
        _windowPanel = data.Panel;

        return data.WindowObject;
    }

    public void QueuePopup(GameObject popup, PopupInfo info)
    {
        _queueWindows.Add(popup);
        _listPopupInfo.Add(info);
    }
    
    private bool IsShowing(string popupName)
    {
        // Returns false on the first entry whose name matches and true otherwise; entries with a
        // null name are skipped, and queued popups are not compared.
        foreach (WindowData window in _listWindows )
        {
            if (window.Name != null && window.Name.Equals(popupName))
            {
                return false;
            }
        }

        return true;
    }
}
