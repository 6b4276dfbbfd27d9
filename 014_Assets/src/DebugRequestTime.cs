/*
 * Measures request latency per string key for debug logging: Begin queues a start time,
 * MarkReceived stamps an arrival, and MarkShown or MarkCanceledOrFailed closes the oldest open
 * entry and logs its durations. Entries under one key are matched first in, first out, so
 * overlapping requests with the same key are closed oldest first. Every method returns at once
 * while IsEnabled is false or the key is blank, and a key's queue is removed as soon as it
 * empties.
 */
using System.Collections.Generic;
using UnityEngine;

public static class DebugRequestTime
{
    private static GameGeneralConfig _cfg;

    /// <summary>
    /// A class rather than a struct so MarkReceived can stamp an entry in place while enumerating
    /// the queue.
    /// </summary>
    private sealed class Entry
    {
        public double Start;
        public double Received; // 0 = not set
    }

    private static readonly Dictionary<string, Queue<Entry>> _q = new();

    private static double Now => Time.realtimeSinceStartupAsDouble;

    public static bool IsEnabled
    {
        get
        {
            // Resolution is retried on each read until it succeeds; a failed or throwing lookup
            // leaves the cache null, which reads as disabled.
            if (_cfg == null)
            {
                try
                {
                    _cfg = ServiceLocator.Resolve<GameGeneralConfig>();
                }
                catch
                {
                    _cfg = null;
                }
            }

            return _cfg != null && _cfg.toDebugRequestsTime;
        }
    }

    public static void Begin(string key)
    {
        if (!IsEnabled)
            return;
        if (string.IsNullOrWhiteSpace(key))
            return;

        if (!_q.TryGetValue(key, out var q) || q == null)
        {
            q = new Queue<Entry>(2);
            _q[key] = q;
        }

        q.Enqueue(new Entry { Start = Now, Received = 0.0 });
    }

    public static void MarkReceived(string key)
    {
        if (!IsEnabled)
            return;
        if (string.IsNullOrWhiteSpace(key))
            return;
        if (!_q.TryGetValue(key, out var q) || q == null || q.Count == 0)
            return;

        // Only the oldest entry still lacking an arrival time is stamped; later entries wait for
        // further calls.
        foreach (var e in q)
        {
            if (e.Received <= 0.0)
            {
                e.Received = Now;
                return;
            }
        }
    }

    public static void MarkShown(
        string key,
        int shownCount)
    {
        if (!IsEnabled)
            return;
        if (string.IsNullOrWhiteSpace(key))
            return;
        if (!_q.TryGetValue(key, out var q) || q == null || q.Count == 0)
            return;

        var e = q.Dequeue();

        double shownAt = Now;
        // When no arrival was marked, arrival is taken as the show time, so net equals total and
        // ui is zero.
        double receivedAt = e.Received > 0.0 ? e.Received : shownAt;

        // Example: start 10.000 s, received 10.250 s and shown 10.300 s give net 250.0 ms, ui 50.0
        // ms and total 300.0 ms.
        double netMs = (receivedAt - e.Start) * 1000.0;
        double uiMs = (shownAt - receivedAt) * 1000.0;
        double totalMs = (shownAt - e.Start) * 1000.0;

        Debug.LogError($"[REQ_TIME] {key} | shown={shownCount} | net={netMs:0.0}ms | ui={uiMs:0.0}ms | total={totalMs:0.0}ms");

        if (q.Count == 0)
            _q.Remove(key);
    }

    public static void MarkCanceledOrFailed(
        string key,
        string reason)
    {
        if (!IsEnabled)
            return;
        if (string.IsNullOrWhiteSpace(key))
            return;
        if (!_q.TryGetValue(key, out var q) || q == null || q.Count == 0)
            return;

        var e = q.Dequeue();

        double now = Now;
        double total = (now - e.Start) * 1000.0;

        Debug.LogError($"[REQ_TIME] {key} | {reason} | total={total:0.0}ms");

        if (q.Count == 0)
            _q.Remove(key);
    }
}
