/*
 * A flags enum, so values combine: SetPositive | ReadNegative is 5.
 */
using System;

namespace UniDataIntegrationHub.Shared.DataAggregator
{
    [Flags]
    public enum DataPositionType
    {
        SetPositive = 1,
        OverwritePositive = 2,
        ReadNegative = 4,
        OverwriteNegative = 8
    }
}
