/*
 * Bundles holders with three optional async callbacks: one for when required content is ready, one
 * for optional content, and one for a failure in required content. The first two receive a holder
 * list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SmartContent.Common.Holders;

namespace SmartContent.Common.DTOs
{
    public class HoldersReadyRequest
    {
        public readonly List<ISmartContentHolder> Holders;
        public readonly Func<List<ISmartContentHolder>, Task> OnRequiredContentReady;
        public readonly Func<List<ISmartContentHolder>, Task> OnOptionalContentReady;
        public readonly Func<Task> OnRequiredContentException;
        
        /// <summary>
        /// Every callback defaults to null, so code that invokes one must check it first.
        /// </summary>
        public HoldersReadyRequest(List<ISmartContentHolder> holders,
            Func<List<ISmartContentHolder>, Task> onRequiredContentReady = null,
            Func<List<ISmartContentHolder>, Task> onOptionalContentReady = null,
            Func<Task> onRequiredContentException = null)
        {
            this.Holders = holders;
            this.OnRequiredContentReady = onRequiredContentReady;
            this.OnOptionalContentReady = onOptionalContentReady;
            this.OnRequiredContentException = onRequiredContentException;
        }
    }
}
