/*
 * Keeps an in-memory, thread-safe registry of long-running jobs keyed by a generated id. Create
 * registers a job as "processing" and returns its id, Complete or Fail later store the result or
 * error with status "done" or "error" and a completion time, and Get lets callers poll by id.
 * Complete and Fail ignore unknown ids, and Get returns null for them. Nothing in the store
 * removes entries.
 */
using System.Collections.Concurrent;

namespace Dashboard.Backend.Controllers;

public class AiJobStore
{
    private readonly ConcurrentDictionary<string, AiJob> _jobs = new();

    public string Create(string operation)
    {
        // The "N" format gives 32 hex digits with no hyphens.
        var jobId = Guid.NewGuid().ToString("N");
        _jobs[jobId] = new AiJob { JobId = jobId, Operation = operation, Status = "processing", CreatedAt = DateTime.UtcNow };
        return jobId;
    }

    public void Complete(string jobId, object data)
    {
        if (_jobs.TryGetValue(jobId, out var job))
        {
            job.Data = data;
            job.Status = "done";
            job.CompletedAt = DateTime.UtcNow;
        }
    }

    public void Fail(string jobId, string error)
    {
        if (_jobs.TryGetValue(jobId, out var job))
        {
            job.Error = error;
            job.Status = "error";
            job.CompletedAt = DateTime.UtcNow;
        }
    }

    public AiJob? Get(string jobId) =>
        _jobs.TryGetValue(jobId, out var job) ? job : null;
}

public class AiJob
{
    public string JobId { get; set; } = "";
    public string Operation { get; set; } = "";
    public string Status { get; set; } = "processing";
    public object? Data { get; set; }
    public string? Error { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? CompletedAt { get; set; }
}
