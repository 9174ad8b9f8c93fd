/*
 * Runs an ordered chain of hooks in which each hook decides when the chain continues. Execute
 * starts at the first hook, and a hook moves on by calling Next on the queue it receives, or skips
 * to the end callback with Terminate. After the last hook, Next invokes the callback that was
 * passed to Execute. Hooks are kept sorted by ascending priority, and the current position is
 * shared state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Logic.Turn
{
    public class UpdateQueue<TOwner, TEventPayload>
    {
        public class UpdateHook
        {
            public string id;
            public int priority;
            
            public UpdateHookDelegate hookDelegate;

            public UpdateHook(string id, int priority, UpdateHookDelegate hookDelegate)
            {
                this.id = id;
                this.priority = priority;
                this.hookDelegate = hookDelegate;
            }
        }

        public delegate void UpdateHookDelegate(TOwner owner, UpdateQueue<TOwner, TEventPayload> queue, TEventPayload payload);
        
        private string _name;
        private List<UpdateHook> _updateHooks = new List<UpdateHook>();
        private int _currentIndex;
        private UpdateHookDelegate _endUpdateHook;
        private TOwner _owner;

        public UpdateQueue(string queueName, TOwner owner)
        {
            _name = queueName;
            _owner = owner;
        }

        public void AddHook(UpdateHook hook)
        {
            _updateHooks.Add(hook);
            // List.Sort is not stable, so hooks with equal priority have no guaranteed order among
            // themselves.
            _updateHooks.Sort((hookA, hookB) => hookA.priority - hookB.priority);
        }

        public void RemoveHook(UpdateHook hook)
        {
            int index = _updateHooks.IndexOf(hook);
            if (index == -1)
            {
                return;
            }
            
            // Removing a hook at or before the current position steps the index back, so the next
            // call to Next lands on the hook that followed it. For example, with hooks A, B and C
            // and B running at index 1, B removes itself, the index becomes 0, and Next then runs
            // C at index 1.
            if (index <= _currentIndex)
            {
                _currentIndex--;   
            }

            _updateHooks.Remove(hook);
        }

        public void Execute(UpdateHookDelegate callback, TEventPayload payload)
        {
            _currentIndex = -1;
            _endUpdateHook = callback;
            Next(payload);
        }

        public void Terminate(TEventPayload payload)
        {
            Debug.Log($"Update Queue: {_name} / Invoke terminate hook index {_currentIndex} of {_updateHooks.Count}");
            _endUpdateHook?.Invoke(_owner, this, payload);
        }

        public void Next(TEventPayload payload)
        {
            _currentIndex++;
            if (_updateHooks.Count > _currentIndex)
            {
                Debug.Log($"Update Queue: {_name} / Invoke update hook index {_currentIndex} of {_updateHooks.Count} - {_updateHooks[_currentIndex].GetType()}");
                _updateHooks[_currentIndex].hookDelegate(_owner, this, payload);
            }
            else
            {
                Debug.Log($"Update Queue: {_name} / Invoke end hook");
                _endUpdateHook?.Invoke(_owner, this, payload);   
            }
        }
    }
}
