/*
 * Holds one Windows Update history entry: its date and result code.
 */
using System;
using WUApiLib;

namespace dradaria.agent.framework.WindowsUpdate
{
    public struct UpdateHistoryRecord
    {
        public DateTime Date;
        public OperationResultCode ResultCode;
    }
}
