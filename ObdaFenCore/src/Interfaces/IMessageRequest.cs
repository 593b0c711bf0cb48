/*
 * Lets callers pull values of a message, picked by its type and integer identifier, optionally
 * only the N most recent, and ask for its logging rate.
 */
using System;

namespace ObdaFen.Core.Interfaces
{
    public interface IMessageRequest
    {
        float[] RequestMessageValues(Type msgType, int identifier);
        float[] RequestMessageValues(Type msgType, int identifier, int NRecentValues);

        /// <summary>
        /// The nullable return lets an implementation report that no rate is known instead of
        /// giving a number.
        /// </summary>
        Nullable<int> RequestMessageLoggingRateHz(Type msgType, int identifier);
    }
}
