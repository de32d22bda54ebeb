/*
 * Process-wide semaphore that admits one holder at a time. Each Wait must be paired with a
 * Release.
 */
namespace TellaZa.Common.Global;

public static class TransactionLock
{
    public static SemaphoreSlim ReplenishmentOrderSendLock { get; } = new SemaphoreSlim(1, 1);
}
