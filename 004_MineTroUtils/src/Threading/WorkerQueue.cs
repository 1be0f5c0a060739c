#region Using Directives

using System;
using System.Collections.Generic;
using System.Threading;
using MineTro.Utils.Logging;

#endregion

namespace MineTro.Utils.Threading {

	/// <summary>
	/// Groups a simple one-thread worker queue.
	/// </summary>
	public class WorkerQueue : IDisposable {
		#region Construction
		/// <summary>
		/// Initializes a new instance of <see cref="WorkerQueue"/>.
		/// </summary>
		public WorkerQueue() {
			InitializeNewWorkerThread();
		}

		void InitializeNewWorkerThread() {
			_worker = new Thread(Worker);
			_worker.IsBackground = true;
			_worker.Start();
		}
		#endregion

		/// <summary>
		/// Gets a <i>shared</i> instance of <see cref="WorkerQueue"/>.
		/// </summary>
		public static WorkerQueue Shared {
			get { return Shared<WorkerQueue>.Instance; }
		}

		/// <summary>
		/// Queue the specified work item.
		/// </summary>
		/// <param name="callback">Callback to execute in a thread queue order.</param>
		public void QueueWorkItem(WaitCallback callback) {
			if(callback != null) {
				lock(_workerItems) {
					_workerItems.Enqueue(callback);
					// Signalled inside the same lock the worker uses to dequeue, so an item added
					// while the worker is about to wait still wakes it.
					_signalContinueExecution.Set();
				}
			}
		}

		/// <summary>
		/// Gets a value indicating if this queue is being cancelled.
		/// </summary>
		public bool Cancelled {
			get { return _cancelled; }
			private set {
				// una vez que se cancelo, debe continuar siempre cancelado
				if(value && !_cancelled) {
					// The flag is never cleared once set. The Set wakes a worker blocked on an
					// empty queue so it sees the flag and exits.
					_cancelled = true;
					_signalContinueExecution.Set();
				}
			}
		}

		/// <summary>
		/// Cancels this worker queue.
		/// </summary>
		public void Cancel() {
			Cancelled = true;
		}

		/// <summary>
		/// Flushes work items against the worker thread.
		/// </summary>
		public void Flush() {
			// Serialises flushes. The worker drains every queued item, leaves its loop, and is
			// joined, so the caller blocks until earlier items ran; a fresh thread then replaces
			// it.
			lock(this) {
				_flush = true;
				_signalContinueExecution.Set();
				_worker.Join();
				// Cleared before the new worker starts, or it could see the flag on an empty
				// queue and end at once.
				_flush = false;
				InitializeNewWorkerThread();
			}
		}

		void Worker() {
			while(!_cancelled) {
				WaitCallback callback = null;

				lock(_workerItems) {
					// While flushing, items keep running until the queue is empty, then the loop
					// ends so Join in Flush can return.
					if(_flush) {
						if(_workerItems.Count > 0) {
							// execute all 
						} else {
							break;
						}
					}

					if(_workerItems.Count > 0) {
						callback = _workerItems.Dequeue();
					}
				}

				if(callback != null) {
					// Runs outside the lock, so a callback can queue more work without blocking on
					// itself.
					callback(null);
				} else {
					if(!_cancelled && _flush == false)
						_signalContinueExecution.WaitOne();
				}
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Disposes of this instance.
		/// </summary>
		public void Dispose() {
			// Pending items are logged and dropped; only a callback already running finishes
			// before Join returns.
			lock(_workerItems) {
				if(_workerItems.Count > 0) {
					using(LogGroup group = Logger.Shared.BeginGroup("WorkerQueue.Dispose")) {
						Logger.Shared.Log(LogSeverity.O5_Error, "workerQueue has still objects to execute but is disposing - methods will NOT execute");
						foreach(var method in _workerItems)
							Logger.Shared.Log(LogSeverity.O5_Error, "method is not executing", method.Method.MemberType, method.Method.Name);
					}

					_workerItems.Clear();
				}
			}

			Cancel();
			_signalContinueExecution.Set();
			_worker.Join();
		}

		#endregion

		Queue<WaitCallback> _workerItems = new Queue<WaitCallback>();
		AutoResetEvent _signalContinueExecution = new AutoResetEvent(false);
		volatile bool _flush = false;
		Thread _worker;
		volatile bool _cancelled;
	}
}
