// Stand-in for UnityEngine.ResourceManagement.AsyncOperations: handles onto a load that has already ended (Succeeded or Failed); Completed handlers are called at the start of the next frame, as Unity's deferred callbacks are, and coroutines can yield them.
using System;
using System.Collections;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    internal sealed class Operation
    {
        internal string key;
        internal Type type;
        internal object result;
        internal AsyncOperationStatus status;
        internal Exception exception;
        internal bool released;
    }

    public struct AsyncOperationHandle : IEnumerator
    {
        internal readonly Operation op;

        internal AsyncOperationHandle(Operation op) => this.op = op;

        public object Result => op?.result;
        public AsyncOperationStatus Status => op?.status ?? AsyncOperationStatus.None;
        public bool IsDone => Status != AsyncOperationStatus.None;
        public Exception OperationException => op?.exception;
        public string DebugName => IsValid() ? op.key : "InvalidHandle";
        public System.Threading.Tasks.Task<object> Task => System.Threading.Tasks.Task.FromResult(Result);
        object IEnumerator.Current => null;

        public event Action<AsyncOperationHandle> Completed
        {
            add
            {
                var handle = this;
                if (IsValid() && value != null) Engine.Defer(() => value(handle));
            }
            // Removing a handler does nothing here, whereas Addressables takes it off the handler
            // list.
            remove { }
        }

        public bool IsValid() => op != null && !op.released;
        public object WaitForCompletion() => Result;
        public AsyncOperationHandle<T> Convert<T>() => new AsyncOperationHandle<T>(op);
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal readonly Operation op;

        internal AsyncOperationHandle(Operation op) => this.op = op;

        public TObject Result => op?.result is TObject result ? result : default;
        public AsyncOperationStatus Status => op?.status ?? AsyncOperationStatus.None;
        public bool IsDone => Status != AsyncOperationStatus.None;
        public Exception OperationException => op?.exception;
        public string DebugName => IsValid() ? op.key : "InvalidHandle";
        public System.Threading.Tasks.Task<TObject> Task => System.Threading.Tasks.Task.FromResult(Result);
        object IEnumerator.Current => null;

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                var handle = this;
                if (IsValid() && value != null) Engine.Defer(() => value(handle));
            }
            // Also does nothing, unlike Addressables.
            remove { }
        }

        public bool IsValid() => op != null && !op.released;
        public TObject WaitForCompletion() => Result;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) => new AsyncOperationHandle(handle.op);
    }
}
