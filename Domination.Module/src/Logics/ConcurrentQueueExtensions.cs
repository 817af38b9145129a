/*
 * Empties a ConcurrentQueue by dequeuing until it reports empty. It throws TimeoutException once
 * more than 20 seconds have passed, which bounds the loop if items keep arriving as fast as they
 * are removed.
 */
using System;
using System.Collections.Concurrent;

namespace Domination.Module.Logics
{
    internal static class ConcurrentQueueExtensions
    {
        public static void Clear<T>(this ConcurrentQueue<T> queue)
        {
            var startTime = DateTime.UtcNow;
            while (queue.TryDequeue(out _))
            {
                var totalWorkTime = (DateTime.UtcNow - startTime).TotalSeconds;
                if (totalWorkTime > 20)
                {
                    throw new TimeoutException($"Превышено время ожидания завершения очистки очереди. Кол-во элементов: {queue.Count}");
                }
            }
        }
    }
}
