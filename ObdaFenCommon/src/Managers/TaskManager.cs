/*
 * Runs actions on dedicated single-threaded-apartment threads and gives each an integer id that
 * can later be used to abort it. StartStaTask records the thread under its id, starts it, and
 * returns a Task that completes or faults with the action. The thread removes its own entry when
 * it ends, and KillTaskById removes the entry and aborts the thread; every access to the shared
 * dictionary and id counter is made under a lock on the dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ObdaFen.Common.Managers
{
    /// <summary>
    /// Static, thread, task management class.
    /// </summary>
    public static class TaskManager
    {
        /// <summary>
        /// Incremented only inside the lock on mActiveTasks, so concurrent callers never receive
        /// the same id.
        /// </summary>
        private static int NextTaskId { get; set; }

        /// <summary>
        /// Maps task id to the thread running it; an entry exists only while that thread is running
        /// and has not been killed.
        /// </summary>
        private static Dictionary<int, Thread> mActiveTasks;

        static TaskManager()
        {
            mActiveTasks = new Dictionary<int, Thread>();
        }

        /// <summary>
        /// Starts a new task on an STA thread.
        /// </summary>
        /// <param name="action">Task to run.</param>
        /// <param name="taskId">Unique task number provided by TaskManager.</param>
        /// <returns>Implements a task.</returns>
        public static Task StartStaTask(Action action, out int taskId)
        {
            lock (mActiveTasks)
            {
                taskId = NextTaskId++;
            }
            // An out parameter cannot be captured by a lambda, so the id is copied to a local the
            // thread body can use.
            int thisTaskId = taskId;

            var tcs = new TaskCompletionSource<object>();
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                    // The result is null because the Task exposes only completion, not a value.
                    tcs.SetResult(null);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
                finally
                {
                    lock (mActiveTasks)
                    {
                        // The entry may already be gone because KillTaskById removes it before
                        // aborting.
                        if (mActiveTasks.ContainsKey(thisTaskId))
                        {
                            mActiveTasks.Remove(thisTaskId);
                        }
                    }
                }
            });

            // The entry is added before Start, so the thread's own removal can never run before
            // the entry exists.
            lock (mActiveTasks)
            {
                mActiveTasks.Add(taskId, thread);
            }
            // Apartment state must be set before Start; it cannot be changed once the thread runs.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            return tcs.Task;
        }

        /// <summary>
        /// Kills the thread associated with this task id.
        /// </summary>
        /// <param name="taskId">Thread id provided by StartStaTask.</param>
        public static void KillTaskById(int taskId)
        {
            Thread activeThread;

            bool found;

            // The lookup and removal happen under one lock, so two callers cannot both find and
            // abort the same thread.
            lock (mActiveTasks)
            {
                found = mActiveTasks.TryGetValue(taskId, out activeThread);
                if (found)
                {
                    mActiveTasks.Remove(taskId);
                }
            }

            if(found)
            {
                // Abort is called outside the lock, so the aborted thread's finally block can take
                // the lock without waiting on this caller.
                activeThread.Abort();
            }
        }
    }
}
