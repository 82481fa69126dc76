// Stand-in for UnityEngine.ResourceManagement.AsyncOperations (Unity Addressables): an already-finished operation handle. Not the real library.
using System;
using System.Collections;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None = 0, Succeeded = 1, Failed = 2 }

    // Every operation of the stand-in finishes synchronously, so the handle carries its result.
    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        private readonly TObject m_Result;
        private readonly bool m_Done;

        public AsyncOperationHandle(TObject result) { m_Result = result; m_Done = true; }

        public bool IsDone => m_Done;
        public TObject Result => m_Result;
        public AsyncOperationStatus Status => m_Done ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.None;
        public Task<TObject> Task => System.Threading.Tasks.Task.FromResult(m_Result);
        public TObject WaitForCompletion() => m_Result;

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { value?.Invoke(this); }
            remove { }
        }

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !m_Done;
        void IEnumerator.Reset() { }
    }
}
