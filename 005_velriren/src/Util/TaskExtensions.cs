using System;
using System.Threading.Tasks;

namespace VelriRen.Util
{
    public static class TaskExtensions
    {
        // NOTE! async void is usually bad practice but here the intent is that
        // any awaited task shall execute a entirely new and unrelated task, not just a part of 
        // the current task. In otherwords:

        // bad: async Task SomePassiveOperation() { await MyTask(); }
        // good: async void SomeActiveOperation() { ...; MyTask.SafeFireAndForget(); }

        /// <summary>
        /// Safely execute the Task without waiting for it to complete before moving 
        /// on to the next line of code; commonly known as "Fire And Forget".
        /// </summary>      
        /// <remarks>
        /// By executing a task with a call to <c>SafeFireAndForget</c> you will not
        /// be able to wait for the task to complete, nor will you be able to catch 
        /// exceptions thrown by the task.
        /// </remarks>
        /// <param name="task">The task to execute.</param>
        /// <param name="returnToCallingContext">Specifies whether or not to
        /// return to the caller's context when the task completes.
        /// </param>
        /// <param name="onException">Optional handler to fire if an exception occurs. Can
        /// also handle exceptions through a try-catch block within the onException action.
        /// </param>        
        public static async void SafeFireAndForget(
                  this Task task,
                  bool returnToCallingContext,
                  Action<Exception> onException = null)
        {
            try
            {
                // With returnToCallingContext false, the rest of this method, including
                // onException, may run on a thread-pool thread instead of the caller's context.
                await task.ConfigureAwait(returnToCallingContext);
            }
            catch (Exception ex) when (onException != null)
            {   // if onException != null
                onException(ex);
            }
        }
    }
}
