using System;
using System.Collections;
using System.Threading;

namespace CielaSpike
{
	/// <summary>
	/// Runs a routine as a coroutine whose steps go to a background thread. It starts in the
	/// background; yielding Ninja.JumpToUnity moves the next steps to the main thread (as plain
	/// coroutine steps) and Ninja.JumpBack moves them back. While the background part runs, the
	/// coroutine waits a frame at a time.
	/// </summary>
	public class Task : IEnumerator
	{
		private readonly IEnumerator _routine;
		private volatile TaskState _state = TaskState.Init;
		private volatile bool _inBackground;
		private object _current;

		public Task(IEnumerator routine)
		{
			_routine = routine;
		}

		public TaskState State => _state;

		public Exception Exception { get; private set; }

		public object Current => _current;

		public bool MoveNext()
		{
			if (_state == TaskState.Init)
			{
				_state = TaskState.Running;
				RunInBackground();
			}
			while (true)
			{
				if (_state != TaskState.Running)
				{
					return false;
				}
				if (_inBackground)
				{
					_current = null;
					return true;
				}
				if (!Step())
				{
					return false;
				}
				if (_routine.Current == Ninja.JumpBack)
				{
					RunInBackground();
					continue;
				}
				if (_routine.Current == Ninja.JumpToUnity)
				{
					continue;
				}
				_current = _routine.Current;
				return true;
			}
		}

		public void Reset()
		{
			throw new NotSupportedException();
		}

		public void Cancel()
		{
			if (_state == TaskState.Init || _state == TaskState.Running)
			{
				_state = TaskState.Cancelled;
			}
		}

		/// <summary>
		/// A coroutine that ends when the task has finished, failed or been cancelled.
		/// </summary>
		public IEnumerator Wait()
		{
			while (_state == TaskState.Init || _state == TaskState.Running)
			{
				yield return null;
			}
		}

		private void RunInBackground()
		{
			_inBackground = true;
			ThreadPool.QueueUserWorkItem(_ =>
			{
				while (_state == TaskState.Running && Step())
				{
					if (_routine.Current == Ninja.JumpToUnity)
					{
						break;
					}
				}
				_inBackground = false;
			});
		}

		/// <summary>
		/// Runs one step of the routine; false when it has ended or failed.
		/// </summary>
		private bool Step()
		{
			try
			{
				if (_routine.MoveNext())
				{
					return true;
				}
				if (_state == TaskState.Running)
				{
					_state = TaskState.Done;
				}
			}
			catch (Exception ex)
			{
				Exception = ex;
				_state = TaskState.Error;
			}
			return false;
		}
	}
}
