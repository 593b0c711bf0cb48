/*
 * Comparison functions over objects that order MotoSimLogMessage instances by name, identifier or
 * port. They return 0 when either argument is not such a message, so mixed or null items count as
 * equal.
 */
using ObdaFen.Core.Messages;
using System;

namespace ObdaFen.Core.Utility
{
    public abstract class Sort
    {
        public static int SortLoggingMessageByNameAscending(object x, object y)
        {
            MotoSimLogMessage X = x as MotoSimLogMessage;
            MotoSimLogMessage Y = y as MotoSimLogMessage;
            if (X != null && Y != null)
            {
                return X.Name.CompareTo(Y.Name);
            }
            return 0;
        }

        public static int SortLoggingMessageByNameDescending(object x, object y)
        {
            MotoSimLogMessage X = x as MotoSimLogMessage;
            MotoSimLogMessage Y = y as MotoSimLogMessage;
            if (X != null && Y != null)
            {
                // Descending order swaps the operands rather than negating the ascending result.
                return Y.Name.CompareTo(X.Name);
            }
            return 0;
        }

        public static int SortLoggingMessageByIdentifierAscending(object x, object y)
        {
            MotoSimLogMessage X = x as MotoSimLogMessage;
            MotoSimLogMessage Y = y as MotoSimLogMessage;
            if (X != null && Y != null)
            {
                return X.Identifier.CompareTo(Y.Identifier);
            }
            return 0;
        }

        public static int SortLoggingMessageByIdentifierDescending(object x, object y)
        {
            MotoSimLogMessage X = x as MotoSimLogMessage;
            MotoSimLogMessage Y = y as MotoSimLogMessage;
            if (X != null && Y != null)
            {
                return Y.Identifier.CompareTo(X.Identifier);
            }
            return 0;
        }

        /// <summary>
        /// Orders CAN first, then COM, then any other port. CAN against COM gives -1, COM against
        /// CAN gives 1, and COM against another port gives -1.
        /// </summary>
        public static int SortLoggingMessageByPort(object x, object y)
        {
            MotoSimLogMessage X = x as MotoSimLogMessage;
            MotoSimLogMessage Y = y as MotoSimLogMessage;
            if (X != null && Y != null)
            {
                if (X.Port == Y.Port)
                {
                    // Equal ports compare as 0 through the enum's own CompareTo.
                    return X.Port.CompareTo(Y.Port);
                }

                // From here on the ports differ, so a CAN on the left always sorts first.
                if (X.Port == MotoSimMessagePort.CAN)
                {
                    return -1;
                }
                else if(X.Port == MotoSimMessagePort.COM)
                {
                    if (X.Port == MotoSimMessagePort.COM && Y.Port == MotoSimMessagePort.CAN)
                    {
                        return 1;
                    }
                    else if (X.Port == MotoSimMessagePort.COM && Y.Port != MotoSimMessagePort.CAN)
                    {
                        return -1;
                    }
                    return 0;
                }
                else
                {
                    // X is neither CAN nor COM and differs from Y, so it sorts after Y.
                    return 1;
                }
            }
            return 0;
        }
    }
}
