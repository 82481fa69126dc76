// Stand-in for UniTask (Cysharp.Threading.Tasks): awaitable tasks driven by the engine stand-in's frame loop. Not the real library.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        /// <summary>
        /// Backed by a Task, so the same UniTask can be awaited more than once here, unlike the
        /// real UniTask, which may be awaited only once.
        /// </summary>
        readonly Task task;
        public UniTask(Task task) { this.task = task; }

        public Task AsTask() => task ?? Task.CompletedTask;
        public TaskAwaiter GetAwaiter() => AsTask().GetAwaiter();

        // Completes at the start of the next engine frame.
        public static UniTask Yield()
        {
            var tcs = new TaskCompletionSource();
            Action onFrame = null;
            onFrame = () => { EngineHost.FrameStarted -= onFrame; tcs.TrySetResult(); };
            EngineHost.FrameStarted += onFrame;
            return new UniTask(tcs.Task);
        }

        // Runs the work at once on the calling (main) thread: the engine stand-in is single-threaded, so work handed
        // to the thread pool must not run beside the frame loop. The awaiting code goes on as after a finished task.
        public static UniTask RunOnThreadPool(Action action)
        {
            try
            {
                action();
                return new UniTask(Task.CompletedTask);
            }
            catch (Exception e)
            {
                return new UniTask(Task.FromException(e));
            }
        }

        public void Forget()
        {
            AsTask().ContinueWith(t => Debug.LogException(t.Exception?.InnerException ?? t.Exception),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        readonly Task<T> task;
        public UniTask(Task<T> task) { this.task = task; }

        public Task<T> AsTask() => task ?? Task.FromResult(default(T));
        public TaskAwaiter<T> GetAwaiter() => AsTask().GetAwaiter();
    }

    public struct AsyncUniTaskMethodBuilder
    {
        AsyncTaskMethodBuilder inner;
        public static AsyncUniTaskMethodBuilder Create() => new() { inner = AsyncTaskMethodBuilder.Create() };
        public UniTask Task => new UniTask(inner.Task);
        public void Start<TSM>(ref TSM sm) where TSM : IAsyncStateMachine => inner.Start(ref sm);
        public void SetStateMachine(IAsyncStateMachine sm) => inner.SetStateMachine(sm);
        public void SetResult() => inner.SetResult();
        public void SetException(Exception e) => inner.SetException(e);
        public void AwaitOnCompleted<TA, TSM>(ref TA a, ref TSM sm) where TA : INotifyCompletion where TSM : IAsyncStateMachine
            => inner.AwaitOnCompleted(ref a, ref sm);
        public void AwaitUnsafeOnCompleted<TA, TSM>(ref TA a, ref TSM sm) where TA : ICriticalNotifyCompletion where TSM : IAsyncStateMachine
            => inner.AwaitUnsafeOnCompleted(ref a, ref sm);
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        AsyncTaskMethodBuilder<T> inner;
        public static AsyncUniTaskMethodBuilder<T> Create() => new() { inner = AsyncTaskMethodBuilder<T>.Create() };
        public UniTask<T> Task => new UniTask<T>(inner.Task);
        public void Start<TSM>(ref TSM sm) where TSM : IAsyncStateMachine => inner.Start(ref sm);
        public void SetStateMachine(IAsyncStateMachine sm) => inner.SetStateMachine(sm);
        public void SetResult(T r) => inner.SetResult(r);
        public void SetException(Exception e) => inner.SetException(e);
        public void AwaitOnCompleted<TA, TSM>(ref TA a, ref TSM sm) where TA : INotifyCompletion where TSM : IAsyncStateMachine
            => inner.AwaitOnCompleted(ref a, ref sm);
        public void AwaitUnsafeOnCompleted<TA, TSM>(ref TA a, ref TSM sm) where TA : ICriticalNotifyCompletion where TSM : IAsyncStateMachine
            => inner.AwaitUnsafeOnCompleted(ref a, ref sm);
    }
}
