/*
 * Slides a UIAlign-positioned element by animating its margin after an optional delay, then
 * removes this component once the motion has almost finished. The popup animation sends goal
 * roll-up and scroll messages, and this is the kind of component that moves the panels.
 */
using UnityEngine;

public class GoalGUIAnimation : MonoBehaviour
{
	private const float AutoDestroyPhase = 0.999f;
	
	private bool _active = false;
	
	private float _animationPhase = 0;
	
	private float _animationSpeed = 0;
	
	private float _animationDelay = 0;
	
	private UIAlign _alignment = null;
	
	private Vector2 _startMargin = Vector2.zero;
	
	private Vector2 _targetMargin = Vector2.zero;
	
	public bool IsActive
	{
		get
		{
			return _active;
		}
	}
	
	private void Awake()
	{
		_alignment = GetComponent<UIAlign>();
	}
	
	private void Update()
	{
		if (_active)
		{
			_animationDelay -= Time.deltaTime;
			if (_animationDelay <= 0)
			{
				// The step shrinks as the phase nears 1, which gives an exponential ease-out; at
				// speed 5 and phase 0.5, one 0.02 s frame adds 0.05. The phase approaches 1
				// without reaching it, hence the 0.999 cutoff.
				_animationPhase += _animationSpeed * (1.0f - _animationPhase) * Time.deltaTime;
				_animationPhase = Mathf.Clamp01(_animationPhase);
				_alignment.m_margin = _startMargin * (1.0f - _animationPhase) + _targetMargin * _animationPhase;
				_alignment.UpdateAlignment();
				if (_animationPhase >= AutoDestroyPhase)
				{
					Destroy(this);
				}
			}
		}
	}
	
	public void Animate(float speed, float delay)
	{
		_active = true;
		_startMargin = _alignment.m_margin;
		_targetMargin = _startMargin;
		// The one-target overload mirrors the horizontal margin, for example from 120 to −120,
		// keeping the vertical margin.
		_targetMargin.x = -_targetMargin.x;
		_animationPhase = 0.0f;
		_animationSpeed = speed;
		_animationDelay = delay;
	}
	
	public void Animate(Vector2 targetMargin, float speed, float delay)
	{
		_active = true;
		_startMargin = _alignment.m_margin;
		_targetMargin = targetMargin;
		_animationPhase = 0.0f;
		_animationSpeed = speed;
		_animationDelay = delay;
	}
}
