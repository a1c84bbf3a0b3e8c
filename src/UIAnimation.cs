/*
 * Base class for timed UI tweens. Subclasses supply UpdateAnimation, and this class calls it every
 * frame after an optional delay, then calls Finish once elapsed time passes Duration. Run resets
 * the time and delay, fetches the easing function and enables the component, and RunAnimation
 * ignores calls while a run is active. Finish fires the callback, then either destroys this
 * component or marks it idle, and it may also deactivate or destroy the whole object.
 */
using UnityEngine;

public abstract class UIAnimation : MonoBehaviour
{
	public bool 				RunOnStart = false;
	public float 				Delay = 0;
	public bool					DisableOnFinish = false;
	public bool					DestroyObjectOnFinish = false;
	
	public float 				Duration = 1;
	public bool 				DestroyOnFinish = true;
	public System.Action 		OnFinishDelegate = delegate{};
	public EZAnimation.EASING_TYPE		InterpolatorType = EZAnimation.EASING_TYPE.ExponentialIn;
	
	protected float 					_time;
	protected float						_delay = 0;
	protected EZAnimation.Interpolator	_interpolator;
	protected bool						_isEnabled = false;
	
    public UIAnimation Setup(float delay, float duration, EZAnimation.EASING_TYPE interpolatorType) {
        Delay = delay;
        Duration = duration;
        InterpolatorType = interpolatorType;
        return this;
    }
    
	/// <summary>
	/// A component that is not set to run on start stays disabled, so Update does not tick until
	/// Run enables it.
	/// </summary>
	void Awake()
	{
		if(!RunOnStart)
			enabled = false;
	}
	
    void Start()
	{
        if(RunOnStart)
        {
            RunAnimation();
        }
    }
    
    public UIAnimation RunAnimation()
	{
        if (_isEnabled)
        {
            return this;
        }
        Run();
        return this;
	}
	
    protected virtual void Run()
    {      
        _interpolator = EZAnimation.GetInterpolator(InterpolatorType);
        enabled = true;
        _isEnabled = true;
        _time = 0;
	    _delay = Delay;    
		// Applying the first frame at once shows the start pose during any delay instead of
		// whatever state the object had before.
		UpdateAnimation();
    }
	
	public virtual void Finish()
	{
        OnFinishDelegate();		

		if(DestroyOnFinish)
			Destroy(this);
		else 
			_isEnabled = false;
		
		if(DisableOnFinish)
			gameObject.active = false;
		
		enabled = false;
		
		if(DestroyObjectOnFinish)
			Destroy(gameObject);
	}
		
	protected abstract void UpdateAnimation();
	
	protected virtual void Update()
	{		
		if(_delay > 0)
		{
			// Dividing by timeScale makes both the delay and the progress count unscaled time. For
			// example, at timeScale 0.5 a 1 second Duration still takes about one real second.
			_delay -= Time.deltaTime / Time.timeScale; 
			return;
		}			
		
		// The last UpdateAnimation can land before the end value, which is why subclasses write
		// their exact end state in Finish.
		if(_time > Duration)
		{
			Finish();
		}
		else
		{			
			UpdateAnimation();
			_time += Time.deltaTime / Time.timeScale; 
		}		
	}	
}
