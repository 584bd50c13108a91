using System;
using System.Collections.Generic;
using System.Threading;

namespace Obbelix.Helpers.Threads
{
	/// <summary>
	/// Hook-based work scheduler of worker threads.
	/// </summary>
	public static class ThreadIdleHook
	{
		/// <summary>
		/// The hook list doubles as the lock object so Register and GetWork share one lock.
		/// </summary>
		private static object Sync
		{
			get
			{
				return hooks;
			}
		}

		public delegate Action Hook(Thread thread);

		private static readonly List<Hook> hooks = new List<Hook>();

		/// <summary>
		/// Adds a method which returns a work that will be performed by worker thread.
		/// </summary>
		public static void Register(Hook hook)
		{
			if (hook == null)
				throw new ArgumentNullException(nameof(hook));
			lock (Sync) {
				if (!hooks.Contains(hook))
					hooks.Add(hook);
			}
		}

		/// <summary>
		/// Hooks run under the lock in registration order; the first non-null action wins, so a
		/// hook must not block or call Register.
		/// </summary>
		private static Action GetWork()
		{
			Thread thread = Thread.CurrentThread;
			lock (Sync) {
				foreach (Hook hook in hooks) {
					Action action = hook(thread);
					if (action != null) {
						return action;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Used for synchronous calls a method registered with Register method.
		/// </summary>
		/// <returns>true if a work is performed; otherwise - false.</returns>
		public static bool Process()
		{
			// When scheduler performs a work, than returns true
			// and a caller call Process again while scheduler returns true.
			// If there are no any work for scheduler, than returns false.
			Action action = GetWork();
			if (action == null) return false;
			action();
			return true;
		}

		/// <summary>
		/// Perform works and wait for time by calling Sleep
		/// </summary>
		/// <param name="check">method which detects that the work is done</param>
		/// <param name="mills">time to waiting</param>
		/// <returns>
		/// true if the method for detecting that the work is done returned true; false if the time is over.
		/// </returns>
		public static bool Pool(Func<bool> check, int mills = int.MaxValue)
		{
			if (check == null)
				throw new ArgumentNullException(nameof(check));

			// The work is picked once and repeated after every sleep for the whole wait; it is not
			// chosen again.
			Action iteration = GetWork();
			if (iteration == null) iteration = delegate { };

			DateTime startTime = DateTime.Now;
			for (; ; ) {
				if (check())
					return true;
				// Elapsed time uses the wall clock, so changing the system clock shortens or
				// lengthens the wait; sleeps last at most 10 ms so check is polled often.
				int delta = mills - (int)DateTime.Now.Subtract(startTime).TotalMilliseconds;
				if (delta <= 0)
					return false;
				if (delta > 10)
					delta = 10;
				ThreadHelper.Sleep(delta);
				iteration();
			}
		}
	}
}
