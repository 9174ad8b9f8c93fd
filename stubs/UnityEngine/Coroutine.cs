// Stand-in for Unity coroutines: stepped once a frame, honouring null, WaitForSeconds(Realtime), WaitUntil, WaitWhile, nested enumerators and other coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
        internal virtual bool KeepWaiting => false;
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour _owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private readonly IEnumerator _routine;
        private object _waitingOn;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _routine = routine;
            _stack.Push(routine);
        }

        internal override bool KeepWaiting => !done;

        internal bool Started(IEnumerator routine) => ReferenceEquals(_routine, routine);

        internal void Step()
        {
            if (done) return;
            if (_waitingOn is YieldInstruction instruction && instruction.KeepWaiting) return;
            if (_waitingOn is CustomYieldInstruction waiting && waiting.keepWaiting) return;
            _waitingOn = null;
            try
            {
                while (_stack.Count > 0)
                {
                    var top = _stack.Peek();
                    if (!top.MoveNext())
                    {
                        _stack.Pop();
                        continue;
                    }
                    var current = top.Current;
                    if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                    {
                        _stack.Push(nested);
                        continue;
                    }
                    _waitingOn = current;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            done = true;
            _owner.coroutines.Remove(this);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        private readonly float _until;

        /// <summary>
        /// The end time is fixed when the instruction is built. A reused instance therefore stops
        /// waiting once that moment has passed. In Unity, each yield of a WaitForSeconds waits the
        /// full duration from the moment it is yielded.
        /// </summary>
        public WaitForSeconds(float seconds) => _until = Time.time + seconds;

        internal override bool KeepWaiting => Time.time < _until;
    }

    public class CustomYieldInstruction : IEnumerator
    {
        public virtual bool keepWaiting => false;
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float _until;

        public WaitForSecondsRealtime(float time) => _until = Time.unscaledTime + time;

        public override bool keepWaiting => Time.unscaledTime < _until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate) => _predicate = predicate;

        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitWhile(Func<bool> predicate) => _predicate = predicate;

        public override bool keepWaiting => _predicate();
    }
}
