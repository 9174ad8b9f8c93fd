using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CALRIVAN {
    /// <summary>
    /// Will only execute an action if enabled
    /// </summary>
    public class ActionQueue {
        /// <summary>
        /// Runs queued coroutines one at a time, in order, on the owner MonoBehaviour.
        /// </summary>
        public enum QueueState {
            Idle,
            Running,
            Paused
        }

        private object _lock = new object();
        private string _name;
        private QueueState _state;

        private readonly List<IEnumerator> _coroutineQueue = new List<IEnumerator>();
        private MonoBehaviour owner;
        private Coroutine _coordinatorCoroutine;

        private IEnumerator _runningCoroutine;
        private Coroutine _runningWrapper;

        public ActionQueue(string queueName, MonoBehaviour owner) {
            this._name = queueName;
            this._state = QueueState.Idle;
            this.owner = owner;
        }

        /// <summary>
        /// Adds the coroutine to the queue. It will be started when the coordinator reaches it.
        /// </summary>
        /// <param name="item"></param>
        public void Enqueue(IEnumerator item) {
            lock (_lock) {
                _coroutineQueue.Add(item);
                // Only an idle queue starts here. A paused queue waits for ResumeCallback.
                if (_state == QueueState.Idle) {
                    Resume();
                }
            }
        }

        private QueueState State() {
            lock (_lock) {
                return _state;
            }
        }

        /// <summary>
        /// Prevent starting the next queued task.
        /// </summary>
        public void Pause() {
            lock (_lock) {
                _state = QueueState.Paused;
            }
        }

        /// <summary>
        /// Resume the queue, starting the coordinator if it is not running.
        /// Enqueuing an item will resume idle queues but will have no effect on paused queues.
        /// </summary>
        private void Resume() {
            lock (_lock) {
                _state = QueueState.Running;
                // At most one coordinator runs at a time.
                if (_coordinatorCoroutine == null) {
                    var coordinator = owner.StartCoroutine(Coordinator());
                    // StartCoroutine runs the coordinator synchronously to its first yield. If it
                    // exited at once, the state is no longer Running, and storing the finished
                    // handle would block every later start.
                    if (_state == QueueState.Running) _coordinatorCoroutine = coordinator;
                }
            }
        }

        /// <summary>
        /// Inserts the entire list of items as the next items to run, before all currently enqueued items.
        /// </summary>
        /// <param name="items"></param>
        public void PrependMultiple(List<IEnumerator> items) {
            lock (_lock) {
                // Prepended items run before the queued ones, and the item already running is not
                // affected.
                _coroutineQueue.InsertRange(0, items);
                if (_state == QueueState.Idle) {
                    Resume();
                }
            }
        }

        /// <summary>
        /// Main driver that loops until the queue is empty.
        /// </summary>
        /// <returns></returns>
        private IEnumerator Coordinator() {
            while (true) {
                lock (_lock) {
                    // A paused queue also ends the coordinator, but its state stays Paused rather
                    // than Idle.
                    if (_coroutineQueue.Count > 0 && _state == QueueState.Running) {
                        _runningCoroutine = _coroutineQueue[0];
                        _coroutineQueue.RemoveAt(0);
                    } else {
                        Debug.Log(_name + " - queue empty");
                        _coordinatorCoroutine = null;
                        if (_state != QueueState.Paused) _state = QueueState.Idle;
                        yield break;
                    }
                }

                // The callback runs on both success and failure, so the running markers are always
                // cleared.
                var wrapper = StartThrowingCoroutine(owner, _runningCoroutine,
                    delegate(Exception exception) {
                        ActionEnded();
                    }
                );
                lock (_lock) {
                    // If the item finished during StartCoroutine, ActionEnded has already nulled
                    // _runningCoroutine, and the finished wrapper is not stored.
                    if (_runningCoroutine != null) _runningWrapper = wrapper;
                }
                yield return wrapper;
            }
        }

        /// <summary>
        /// Starts a coroutine, but catches an exception thrown from the internals
        /// </summary>
        /// <param name="monoBehaviour">runner instance</param>
        /// <param name="enumerator">new coroutine</param>
        /// <param name="done">callback that runs after coroutine ends (null if completed successfully) </param>
        /// <returns></returns>
        private static Coroutine StartThrowingCoroutine(MonoBehaviour monoBehaviour, IEnumerator enumerator, Action<Exception> done) {
            return monoBehaviour.StartCoroutine(RunThrowingIterator(enumerator, done));
        }
        
        /// <summary>
        /// Iterates the given <paramref name="enumerator"/> in a try/catch block,
        /// and passes any exceptions to the passed in <paramref name="done"/> function.
        /// </summary>
        /// <param name="enumerator"></param>
        /// <param name="done"></param>
        /// <returns></returns>
        private static IEnumerator RunThrowingIterator(IEnumerator enumerator, Action<Exception> done) {
            while (true) {
                object current;

                // since you can't yield in a catch block,
                // we have to put a try around MoveNext() instead of the
                // whole while loop.
                try {
                    if (!enumerator.MoveNext()) break;
                    current = enumerator.Current;
                } catch (Exception e)
                {
                    // done(e) could result in another exception, so we get
                    // *better* exception information by reporting this one completly separately,
                    // than by using a finally block (which leaves the first exception information behind).
                    UnityEngine.Debug.Break();
                    UnityEngine.Debug.LogError(e);
                    done?.Invoke(e);
                    yield break;
                }
                yield return current;
            }
            // A normal finish reports null.
            done?.Invoke(null);
        }

        public Animation.Callback ResumeCallback() {
            return new Animation.Callback(Resume);
        }

        /// <summary>
        /// Enqueued as an item, this pauses the queue so later items wait for ResumeCallback.
        /// </summary>
        public IEnumerator PauseAction() {
            Pause();
            yield return null;
        }
        
        /// <summary>
        /// The function runs one frame after the item starts.
        /// </summary>
        public IEnumerator CreateAction(Action function) {
            yield return null;
            function();
        }
        
        /// <summary>
        /// Stops the running item, or drops the next queued one when nothing is running. Stopping
        /// the wrapper skips ActionEnded, so the fields are cleared here.
        /// </summary>
        public void CancelCurrent() {
            lock (_lock) {
                if (_state == QueueState.Idle) {
                    return;
                }

                if (_runningCoroutine != null) {
                    if (_runningWrapper != null) owner.StopCoroutine(_runningWrapper);
                    _runningWrapper = null;
                    _runningCoroutine = null;
                } else {
                    if (_coroutineQueue.Count > 0) {
                        _coroutineQueue.RemoveAt(0);
                    }
                }
            }
        }

        public void CancelItem(IEnumerator item) {
            lock (_lock) {
                // Removing an item that is not queued changes nothing.
                _coroutineQueue.Remove(item);
                if (_runningCoroutine == item) {
                    if (_runningWrapper != null) owner.StopCoroutine(_runningWrapper);
                    _runningWrapper = null;
                    _runningCoroutine = null;
                }
            }
        }

        /// <summary>
        /// Clears the queue and stops the current task
        /// </summary>
        public void Clear() {
            // Pausing first keeps the coordinator from taking the next item once the current one
            // is cancelled.
            Pause();
            CancelCurrent();
                
            lock (_lock) {
                _coroutineQueue.Clear();
            }
        }

        private void ActionEnded() {
            lock (_lock) {
                _runningCoroutine = null;
                _runningWrapper = null;
            }
        }
    }
}
