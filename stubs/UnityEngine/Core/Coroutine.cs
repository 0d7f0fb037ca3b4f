// Stand-in for UnityEngine.Coroutine (engine stand-in): a running IEnumerator owned by a MonoBehaviour. It
// runs at once up to its first yield, then the player loop resumes it: after `null` (or any other value) on
// the next frame, after WaitForSeconds once game time has passed, after WaitForEndOfFrame at the frame's end,
// after a yielded Coroutine or nested IEnumerator when that one has finished, after an AsyncOperation/WWW
// when it is done.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		private enum Wait
		{
			NextFrame,
			Seconds,
			EndOfFrame,
			Poll,
			Child,
		}

		// Running (not finished, not stopped) coroutines in start order.
		private static readonly List<Coroutine> s_running = new List<Coroutine>();
		// Counts the loop's coroutine passes, so a coroutine is resumed at most once per pass.
		private static int s_pass;

		internal readonly MonoBehaviour m_owner;
		internal readonly IEnumerator m_routine;
		internal readonly string m_methodName;
		private bool m_done;
		private Wait m_wait;
		private int m_yieldFrame;
		private int m_yieldPass;
		private double m_resumeTime;
		private Func<bool> m_poll;
		private Coroutine m_child;
		private readonly List<Coroutine> m_waiters = new List<Coroutine>();

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			m_owner = owner;
			m_routine = routine;
			m_methodName = methodName;
			s_running.Add(this);
		}

		// Runs the routine until it yields something to wait for, or ends.
		internal void Step()
		{
			while (!m_done)
			{
				bool more;
				try
				{
					more = m_routine.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e, m_owner);
					more = false;
				}
				if (m_done)
				{
					// Stopped from inside its own step.
					return;
				}
				if (!more)
				{
					Finish();
					return;
				}
				object current = m_routine.Current;
				m_yieldFrame = Time.frameCount;
				m_yieldPass = s_pass;
				IEnumerator nested = current as IEnumerator;
				Coroutine child = current as Coroutine;
				if (nested != null)
				{
					child = m_owner.StartCoroutine(nested);
				}
				if (child != null)
				{
					if (child.m_done)
					{
						continue;
					}
					m_wait = Wait.Child;
					m_child = child;
					child.m_waiters.Add(this);
					return;
				}
				WaitForSeconds seconds = current as WaitForSeconds;
				AsyncOperation op = current as AsyncOperation;
				WWW www = current as WWW;
				if (seconds != null)
				{
					m_wait = Wait.Seconds;
					m_resumeTime = Time.s_time + seconds.m_Seconds;
				}
				else if (current is WaitForEndOfFrame)
				{
					m_wait = Wait.EndOfFrame;
				}
				else if (op != null)
				{
					m_wait = Wait.Poll;
					m_poll = () => op.isDone;
				}
				else if (www != null)
				{
					m_wait = Wait.Poll;
					m_poll = () => www.isDone;
				}
				else
				{
					m_wait = Wait.NextFrame;
				}
				return;
			}
		}

		private void Finish()
		{
			m_done = true;
			s_running.Remove(this);
			foreach (Coroutine waiter in m_waiters.ToArray())
			{
				if (!waiter.m_done && waiter.m_wait == Wait.Child && waiter.m_child == this)
				{
					waiter.m_child = null;
					waiter.Step();
				}
			}
			m_waiters.Clear();
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			for (int i = s_running.Count - 1; i >= 0; i--)
			{
				if (i < s_running.Count && s_running[i].m_owner == (object)owner && match(s_running[i]))
				{
					s_running[i].m_done = true;
					s_running.RemoveAt(i);
				}
			}
		}

		// The player loop's coroutine pass (endOfFrame false) or end-of-frame pass (true).
		internal static void RunPhase(bool endOfFrame)
		{
			int frame = Time.frameCount;
			int pass = ++s_pass;
			foreach (Coroutine co in s_running.ToArray())
			{
				if (co.m_done || co.m_yieldPass >= pass)
				{
					continue;
				}
				bool nextFrame = !endOfFrame && co.m_yieldFrame < frame;
				bool ready;
				switch (co.m_wait)
				{
					case Wait.NextFrame:
						ready = nextFrame;
						break;
					case Wait.Seconds:
						ready = nextFrame && Time.s_time + Time.Epsilon >= co.m_resumeTime;
						break;
					case Wait.EndOfFrame:
						ready = endOfFrame;
						break;
					case Wait.Poll:
						ready = nextFrame && co.m_poll();
						break;
					default:
						ready = false;
						break;
				}
				if (ready)
				{
					co.Step();
				}
			}
		}

		internal static void ResetStatics()
		{
			foreach (Coroutine co in s_running)
			{
				co.m_done = true;
			}
			s_running.Clear();
		}
	}
}
