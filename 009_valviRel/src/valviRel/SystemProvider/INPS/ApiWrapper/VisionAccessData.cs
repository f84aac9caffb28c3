/*
 * Lets callers run work against a Vision COM wrapper synchronously through a queue shared with
 * other code. DoWork tags each action with a fresh Guid, enqueues it, then polls the shared
 * completed-work bag until that Guid appears. The queue and bag given to the constructor must
 * therefore be the same instances that the queue's consumer reads and writes.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace valviRel.SystemProvider.INPS.ApiWrapper
{
    /// <summary>
    /// Encapsulates an instance of the Vision API
    /// </summary>
    public class VisionAccessData
    {
        private readonly IVisionComWrapper _comObject;
        private readonly Action _fnKillThread;
        private readonly ConcurrentQueue<Tuple<Guid, Action<IVisionComWrapper>>> _queueActions;
        private readonly ConcurrentBag<Guid> _completedWork;

        public VisionAccessData(
            IVisionComWrapper comObject,
            Action fnKillThread,
            ConcurrentQueue<Tuple<Guid, Action<IVisionComWrapper>>> queueActions,
            ConcurrentBag<Guid> completedWork)
        {
            _comObject = comObject;
            _fnKillThread = fnKillThread;
            _queueActions = queueActions;
            _completedWork = completedWork;
        }

        public void DoWork(Action<IVisionComWrapper> action)
        {
            var workId = Guid.NewGuid();
            _queueActions.Enqueue(Tuple.Create(workId, action));
            
            // busy loop waiting for the action completion.
            while (!_completedWork.Contains(workId))
            {
                // Polls every 25 ms with no timeout, so the call returns only after the work id
                // has been added to the bag.
                Thread.Sleep(25);
            }
        }

        public bool SuccessfulCreation => _comObject != null;

        public void KillThread()
        {
            _fnKillThread();
        }
    }
}
