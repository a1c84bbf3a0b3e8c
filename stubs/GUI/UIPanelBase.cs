// Stand-in for the GUI add-on's UIPanelBase (add-on not available here): a panel that runs show/dismiss transitions.
// Transitions have no animation here: one started now ends on the panel's next Update, which then calls and clears
// the temporary transition delegates.
using UnityEngine;

public class UIPanelBase : MonoBehaviour
{
	public delegate void TransitionCompleteDelegate(UIPanelBase panel, EZTransition transition);

	public EZTransitionList transitions = new EZTransitionList();

	bool m_transitioning;
	EZTransition m_transition;
	TransitionCompleteDelegate m_tempDelegates;

	public EZTransitionList Transitions
	{
		get { return transitions; }
	}

	public bool IsTransitioning
	{
		get { return m_transitioning; }
	}

	public void AddTempTransitionDelegate(TransitionCompleteDelegate del)
	{
		m_tempDelegates += del;
	}

	public void StartTransition(UIPanelManager.SHOW_MODE mode)
	{
		int i = (int)mode;
		m_transition = i < transitions.list.Length ? transitions.list[i] : null;
		m_transitioning = true;
	}

	public void BringIn()
	{
		gameObject.SetActive(true);
		StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
	}

	void Update()
	{
		if (!m_transitioning)
			return;
		m_transitioning = false;
		TransitionCompleteDelegate dels = m_tempDelegates;
		m_tempDelegates = null;
		if (dels != null)
			dels(this, m_transition);
	}
}
