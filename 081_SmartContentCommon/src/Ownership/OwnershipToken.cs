/*
 * Token tagged with an owner id whose asynchronous disposal runs the subscribed callbacks. When
 * several are subscribed, only the task of the last one is returned.
 */
using System;
using System.Threading.Tasks;

namespace SmartContent.Common.Ownership
{
    public class OwnershipToken
    {
        #region Events
        public event Func<Task> Subscribe;
        #endregion
        
        public readonly string OwnerId;
        
        public OwnershipToken(string ownerId = null)
        {
            this.OwnerId = ownerId;
        }
        
        public Task DisposeAsync()
        {
            // Returns a completed task when nothing is subscribed.
            return Subscribe?.Invoke() ?? Task.CompletedTask;
        }
    }
}
