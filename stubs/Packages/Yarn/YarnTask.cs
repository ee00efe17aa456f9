// Stand-in for Yarn Spinner's YarnTask: an awaitable over System.Threading.Tasks.Task (no Unity Awaitable here).
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Yarn.Unity
{
    /// <summary>A task a presenter returns; default is an already completed task.</summary>
    [AsyncMethodBuilder(typeof(YarnTaskMethodBuilder))]
    public readonly struct YarnTask
    {
        readonly Task task;

        public YarnTask(Task task) => this.task = task;

        public static YarnTask CompletedTask => default;
        public bool IsCompleted => task == null || task.IsCompleted;
        public TaskAwaiter GetAwaiter() => (task ?? Task.CompletedTask).GetAwaiter();
        public static YarnTask<T> FromResult<T>(T value) => new YarnTask<T>(value);

        public static implicit operator YarnTask(Task task) => new YarnTask(task);
    }

    /// <summary>A task with a result; default is completed with the default result.</summary>
    [AsyncMethodBuilder(typeof(YarnTaskMethodBuilder<>))]
    public readonly struct YarnTask<T>
    {
        readonly Task<T> task;
        readonly T result;

        public YarnTask(Task<T> task)
        {
            this.task = task;
            result = default;
        }

        public YarnTask(T result)
        {
            task = null;
            this.result = result;
        }

        public bool IsCompleted => task == null || task.IsCompleted;
        public T Result => task != null ? task.Result : result;
        public TaskAwaiter<T> GetAwaiter() => (task ?? Task.FromResult(result)).GetAwaiter();

        public static implicit operator YarnTask<T>(Task<T> task) => new YarnTask<T>(task);
        public static implicit operator YarnTask(YarnTask<T> t) => new YarnTask(t.task);
    }

    /// <summary>Lets presenters write `async YarnTask` methods.</summary>
    public struct YarnTaskMethodBuilder
    {
        AsyncTaskMethodBuilder inner;

        public static YarnTaskMethodBuilder Create() => new YarnTaskMethodBuilder { inner = AsyncTaskMethodBuilder.Create() };
        public YarnTask Task => new YarnTask(inner.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => inner.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => inner.SetStateMachine(stateMachine);
        public void SetResult() => inner.SetResult();
        public void SetException(Exception exception) => inner.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => inner.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    /// <summary>Lets presenters write `async YarnTask&lt;T&gt;` methods.</summary>
    public struct YarnTaskMethodBuilder<T>
    {
        AsyncTaskMethodBuilder<T> inner;

        public static YarnTaskMethodBuilder<T> Create() => new YarnTaskMethodBuilder<T> { inner = AsyncTaskMethodBuilder<T>.Create() };
        public YarnTask<T> Task => new YarnTask<T>(inner.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => inner.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => inner.SetStateMachine(stateMachine);
        public void SetResult(T result) => inner.SetResult(result);
        public void SetException(Exception exception) => inner.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => inner.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
}
