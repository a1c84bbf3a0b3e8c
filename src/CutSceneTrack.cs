/*
 * Runs queued cut-scene commands in order: Next advances the front command and, when it reports
 * false, ends and drops it and begins the next. Begin and Next need at least one command.
 */
using System.Collections.Generic;

public sealed class CutSceneTrack : MonoBehaviourAndLog
{
	public CutSceneTrack()
	{
		m_Commands = new List<CutSceneCommand>();
	}
	
	public void AddCommand(CutSceneCommand command)
	{
		m_Commands.Add(command);
	}

	public bool IsValid
	{
		get {return m_Commands.Count > 0;}
	}
	
	public void Begin()
	{
        m_Commands[0].Begin();
	}

	public bool Next()
	{
        if (!m_Commands[0].Next())
		{
            m_Commands[0].End();

            m_Commands.RemoveAt(0);

            if (IsValid)
			{
                m_Commands[0].Begin();
			}
		}
		
		return IsValid;
	}
	
	private readonly List<CutSceneCommand> m_Commands;
}
