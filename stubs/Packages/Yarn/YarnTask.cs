// Stand-in for Yarn Spinner's YarnTask: the tasks a presenter returns, here always complete (no Unity Awaitable here).

namespace Yarn.Unity
{
    /// <summary>A task a presenter returns; default is an already completed task.</summary>
    public readonly struct YarnTask
    {
        public static YarnTask CompletedTask => default;
        public static YarnTask<T> FromResult<T>(T value) => new YarnTask<T>(value);
    }

    /// <summary>A task with a result; default is completed with the default result.</summary>
    public readonly struct YarnTask<T>
    {
        readonly T result;

        public YarnTask(T result)
        {
            this.result = result;
        }

        public T Result => result;
    }
}
