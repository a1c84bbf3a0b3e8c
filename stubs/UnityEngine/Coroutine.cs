// Stand-in for the Unity engine's Coroutine and its scheduler (engine not available here).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Runs each coroutine as a stack of enumerators. Start steps the routine at once to its first
	/// yield, a yielded IEnumerator is pushed and run inline, and Run resumes each routine whose
	/// wait is over, finishing those whose owner is destroyed or inactive.
	/// </summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { NextFrame, Seconds, EndOfFrame, Routine, Operation }

		internal MonoBehaviour m_owner;
		internal string m_methodName;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal bool m_done;
		internal Wait m_wait;
		internal int m_yieldFrame;
		internal float m_until;
		internal object m_waitFor;

		internal Coroutine()
		{
		}
	}

	internal static class Coroutines
	{
		internal static readonly List<Coroutine> s_running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
				return null;
			if (owner.m_gameObject != null && owner.m_gameObject.m_inScene && !owner.m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.m_owner = owner;
			c.m_methodName = methodName;
			c.m_stack.Push(routine);
			s_running.Add(c);
			Step(c);
			return c;
		}

		internal static void Stop(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine c in s_running.ToArray())
				if (ReferenceEquals(c.m_owner, owner) && (methodName == null || c.m_methodName == methodName))
					Finish(c);
		}

		static void Finish(Coroutine c)
		{
			c.m_done = true;
			c.m_stack.Clear();
			s_running.Remove(c);
		}

		static void Step(Coroutine c)
		{
			while (!c.m_done)
			{
				IEnumerator top = c.m_stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(c);
					return;
				}
				if (c.m_done)
					return;
				if (!moved)
				{
					c.m_stack.Pop();
					if (c.m_stack.Count == 0)
					{
						Finish(c);
						return;
					}
					continue;
				}
				object y = top.Current;
				IEnumerator nested = y as IEnumerator;
				if (nested != null)
				{
					c.m_stack.Push(nested);
					continue;
				}
				c.m_yieldFrame = Engine.s_frameIndex;
				c.m_waitFor = null;
				if (y is WaitForSeconds)
				{
					c.m_wait = Coroutine.Wait.Seconds;
					c.m_until = Time.time + ((WaitForSeconds)y).m_Seconds;
				}
				else if (y is WaitForEndOfFrame)
					c.m_wait = Coroutine.Wait.EndOfFrame;
				else if (y is Coroutine)
				{
					c.m_wait = Coroutine.Wait.Routine;
					c.m_waitFor = y;
				}
				else if (y is AsyncOperation)
				{
					c.m_wait = Coroutine.Wait.Operation;
					c.m_waitFor = y;
				}
				else
					c.m_wait = Coroutine.Wait.NextFrame;
				return;
			}
		}

		static bool OwnerAlive(Coroutine c)
		{
			MonoBehaviour o = c.m_owner;
			if (o.m_destroyed || o.m_gameObject == null || o.m_gameObject.m_destroyed)
				return false;
			return !o.m_gameObject.m_inScene || o.m_gameObject.activeInHierarchy;
		}

		// Runs the coroutines whose wait is over (endOfFrame: those waiting for the end of the frame).
		internal static void Run(bool endOfFrame)
		{
			foreach (Coroutine c in s_running.ToArray())
			{
				if (c.m_done)
					continue;
				if (!OwnerAlive(c))
				{
					Finish(c);
					continue;
				}
				bool ready;
				if (endOfFrame)
					ready = c.m_wait == Coroutine.Wait.EndOfFrame;
				else
				{
					switch (c.m_wait)
					{
						case Coroutine.Wait.NextFrame: ready = Engine.s_frameIndex > c.m_yieldFrame; break;
						case Coroutine.Wait.Seconds: ready = Time.time >= c.m_until; break;
						case Coroutine.Wait.Routine: ready = ((Coroutine)c.m_waitFor).m_done; break;
						case Coroutine.Wait.Operation: ready = ((AsyncOperation)c.m_waitFor).isDone && Engine.s_frameIndex > c.m_yieldFrame; break;
						default: ready = false; break;
					}
				}
				if (ready)
					Step(c);
			}
		}

		internal static void Clear()
		{
			foreach (Coroutine c in s_running.ToArray())
				Finish(c);
		}
	}
}
