/*
 * Runs an IEnumerator on a MonoBehaviour by wrapping it in a Task and starting that Task as a
 * Unity coroutine, optionally returning the Task.
 */
using UnityEngine;
using System.Collections;

namespace CielaSpike
{
	public static class Ninja
	{
		/// <summary>
		/// Two distinct plain objects, told apart only by reference.
		/// </summary>
		public readonly static object JumpToUnity;
		public readonly static object JumpBack;

		static Ninja()
		{
			JumpToUnity = new object();
			JumpBack = new object();
		}
	}

	public static class ThreadNinjaMonoBehaviourExtensions
	{
		public static Coroutine StartCoroutineAsync(
			this MonoBehaviour behaviour,
			IEnumerator routine, out Task task)
		{
			task = new Task(routine);
			return behaviour.StartCoroutine(task);
		}

		public static Coroutine StartCoroutineAsync
			(this MonoBehaviour behaviour, IEnumerator routine)
		{
			Task task;
			return StartCoroutineAsync(behaviour, routine, out task);
		}
	}
}
