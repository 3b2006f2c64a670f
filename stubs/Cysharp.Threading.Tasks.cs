// Stand-in for Cysharp's UniTask, which NuGet does not serve here: `async UniTask` methods run on
// the player loop, and UniTask.Yield resumes on the next frame, ending in cancellation once its
// token is cancelled. Not Cysharp's code: written from what the game's scripts call.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        public static YieldAwaitable Yield() => default;
        public static YieldAwaitable Yield(CancellationToken cancellationToken) => new YieldAwaitable(cancellationToken);
    }

    public readonly struct YieldAwaitable
    {
        readonly CancellationToken _token;
        public YieldAwaitable(CancellationToken token) => _token = token;
        public Awaiter GetAwaiter() => new Awaiter(_token);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly CancellationToken _token;
            public Awaiter(CancellationToken token) => _token = token;
            public bool IsCompleted => false;
            public void GetResult() => _token.ThrowIfCancellationRequested();
            public void OnCompleted(Action continuation) => PlayerLoop.Schedule(double.NegativeInfinity, continuation);
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    /// <summary>Runs the method as a Task does; an error other than cancellation is logged, as UniTask reports unobserved ones.</summary>
    public struct AsyncUniTaskMethodBuilder
    {
        AsyncTaskMethodBuilder _builder;
        public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder { _builder = AsyncTaskMethodBuilder.Create() };
        public UniTask Task => default;
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => _builder.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => _builder.SetStateMachine(stateMachine);
        public void SetResult() => _builder.SetResult();

        public void SetException(Exception exception)
        {
            if (!(exception is OperationCanceledException)) Debug.LogException(exception);
            _builder.SetResult();
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => _builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => _builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
}
