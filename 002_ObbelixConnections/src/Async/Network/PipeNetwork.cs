/*
 * Holds a set of pipes and reruns the subclass routing step, DoPipesProcessing, whenever a member
 * opens, closes or changes Rx or Tx availability. Adding a pipe subscribes it and routes at once.
 * Removing or clearing unsubscribes and routes again over the remaining set.
 */
using Obbelix.Connections.Async.Link;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Obbelix.Connections.Async.Network
{
	public abstract class PipeNetwork<T>
	{

		public PipeNetwork()
		{
			Pipes = new PipeList(this);
		}

		public ICollection<IAsyncPipe<T>> Pipes { get; private set; }
		/// <summary>
		/// Routing runs immediately, so data already waiting on the new pipe moves without waiting
		/// for an event.
		/// </summary>
		private void PipeAdded(IAsyncPipe<T> pipe)
		{
			pipe.IsOpenedChanged += DoPipesProcessing;
			pipe.Rx.AvailableChanged += DoPipesProcessing;
			pipe.Tx.AvailableChanged += DoPipesProcessing;
			DoPipesProcessing();
		}
		private void PipeRemoved(IAsyncPipe<T> pipe)
		{
			pipe.IsOpenedChanged -= DoPipesProcessing;
			pipe.Rx.AvailableChanged -= DoPipesProcessing;
			pipe.Tx.AvailableChanged -= DoPipesProcessing;
		}

		protected abstract void DoPipesProcessing();

		private sealed class PipeList : ICollection<IAsyncPipe<T>>
		{
			private readonly PipeNetwork<T> owner;
			private readonly List<IAsyncPipe<T>> pipes;

			public PipeList(PipeNetwork<T> owner)
			{
				if (owner == null)
					throw new ArgumentNullException("owner");
				this.owner = owner;
				pipes = new List<IAsyncPipe<T>>();
			}

			public int Count { get { return pipes.Count; } }
			public bool IsReadOnly { get { return false; } }

			public void Add(IAsyncPipe<T> pipe)
			{
				if (pipe == null)
					throw new ArgumentNullException("pipe");
				// Duplicates are rejected, so a pipe's events are never subscribed twice.
				if (pipes.Contains(pipe))
					throw new ArgumentOutOfRangeException("pipe");
				pipes.Add(pipe);
				owner.PipeAdded(pipe);
			}

			public void Clear()
			{
				// Every pipe is unsubscribed before the list is emptied, and routing then runs
				// once rather than once per pipe.
				foreach (var pipe in pipes)
					owner.PipeRemoved(pipe);
				pipes.Clear();
				owner.DoPipesProcessing();
			}

			public bool Contains(IAsyncPipe<T> item) { return pipes.Contains(item); }
			public void CopyTo(IAsyncPipe<T>[] array, int arrayIndex) { pipes.CopyTo(array, arrayIndex); }

			public bool Remove(IAsyncPipe<T> pipe)
			{
				if (pipe == null)
					throw new ArgumentNullException("pipe");
				if (!pipes.Contains(pipe))
					return false;
				pipes.Remove(pipe);
				owner.PipeRemoved(pipe);
				owner.DoPipesProcessing();
				return true;
			}


			#region IEnumerable

			public IEnumerator<IAsyncPipe<T>> GetEnumerator() { return pipes.GetEnumerator(); }
			IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

			#endregion IEnumerable
		}
	}
}
