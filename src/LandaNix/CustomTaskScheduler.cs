using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LandaNix
{
    /// <summary>
    /// The scheduler every background call runs on: a few background threads of its own, so the
    /// web calls neither block the UI thread nor wait for the thread pool.
    /// </summary>
    public sealed class CustomTaskScheduler : TaskScheduler
    {
        private const int ThreadCount = 4;
        private readonly BlockingCollection<Task> _tasks = new BlockingCollection<Task>();

        private CustomTaskScheduler()
        {
            for (int i = 0; i < ThreadCount; i++)
            {
                new Thread(() =>
                {
                    foreach (Task task in _tasks.GetConsumingEnumerable())
                    {
                        TryExecuteTask(task);
                    }
                })
                { IsBackground = true, Name = "CustomTaskScheduler" }.Start();
            }
        }

        public static new CustomTaskScheduler Current { get; } = new CustomTaskScheduler();

        public override int MaximumConcurrencyLevel
        {
            get { return ThreadCount; }
        }

        protected override void QueueTask(Task task)
        {
            _tasks.Add(task);
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return Thread.CurrentThread.Name == "CustomTaskScheduler" && TryExecuteTask(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return _tasks.ToArray();
        }
    }
}
