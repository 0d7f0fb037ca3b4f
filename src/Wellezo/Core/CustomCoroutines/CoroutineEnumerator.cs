using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Wellezo.Core.CustomCoroutines
{
	/// <summary>
	/// Runs a coroutine together with every IEnumerator it yields, one nested level after another,
	/// and hands an exception thrown at any level to the handlers added with TryCatch; the coroutine
	/// ends there. Other yielded values (null, WaitForSeconds, ...) go out to whoever drives it, so it
	/// can be started by Coroutines.Begin or yielded from another coroutine.
	/// </summary>
	public class CoroutineEnumerator : IEnumerator
	{
		private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		private readonly List<Func<Exception, CoroutineStack, bool>> _handlers = new List<Func<Exception, CoroutineStack, bool>>();
		private object _current;
		private bool _stopped;

		public CoroutineEnumerator(IEnumerator routine)
		{
			if (routine != null)
			{
				_stack.Push(routine);
			}
		}

		/// <summary>
		/// True once the coroutine has run to its end, thrown, or been stopped.
		/// </summary>
		public bool Executed { get; private set; }

		/// <summary>
		/// handler receives any exception thrown inside the coroutine and the coroutine stack at that
		/// moment. Returns this, so it can follow Begin(...) or a coroutine call directly.
		/// </summary>
		public CoroutineEnumerator TryCatch(Action<Exception, CoroutineStack> handler)
		{
			_handlers.Add(delegate(Exception e, CoroutineStack stack)
			{
				handler(e, stack);
				return true;
			});
			return this;
		}

		/// <summary>
		/// handler receives only exceptions of type TException.
		/// </summary>
		public CoroutineEnumerator TryCatch<TException>(Action<TException> handler) where TException : Exception
		{
			_handlers.Add(delegate(Exception e, CoroutineStack stack)
			{
				TException match = e as TException;
				if (match == null)
				{
					return false;
				}
				handler(match);
				return true;
			});
			return this;
		}

		/// <summary>
		/// Ends the coroutine before its next step.
		/// </summary>
		public void Stop()
		{
			_stopped = true;
		}

		public object Current
		{
			get { return _current; }
		}

		public bool MoveNext()
		{
			_current = null;
			while (!_stopped && _stack.Count > 0)
			{
				IEnumerator top = _stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					CoroutineStack stack = new CoroutineStack(_stack);
					_stack.Clear();
					Executed = true;
					HandleException(e, stack);
					return false;
				}

				if (!moved)
				{
					_stack.Pop();
					continue;
				}

				IEnumerator nested = top.Current as IEnumerator;
				if (nested != null)
				{
					_stack.Push(nested);
					continue;
				}

				_current = top.Current;
				return true;
			}

			_stack.Clear();
			Executed = true;
			return false;
		}

		public void Reset()
		{
			throw new NotSupportedException("A coroutine cannot be restarted");
		}

		private void HandleException(Exception e, CoroutineStack stack)
		{
			bool handled = false;
			foreach (Func<Exception, CoroutineStack, bool> handler in _handlers)
			{
				handled |= handler(e, stack);
			}
			if (!handled)
			{
				Debug.LogError("Unhandled exception in coroutine: " + e + "\n" + stack);
			}
		}
	}
}
