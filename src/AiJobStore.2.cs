using System;
using System.Collections.Concurrent;

namespace Dashboard.Backend.Controllers;

public class AiJobStore
{
    private readonly ConcurrentDictionary<string, AiJob> _jobs = new();

    public string Create(string operation)
    {
        var id = Guid.NewGuid().ToString("N");
        _jobs[id] = new AiJob { JobId = id, Operation = operation, Status = "processing", CreatedAt = DateTime.UtcNow };
        return id;
    }

    public void Complete(string jobId, object? data)
    {
        if (_jobs.TryGetValue(jobId, out var job))
        {
            job.Status = "done";
            job.Data = data;
            job.CompletedAt = DateTime.UtcNow;
        }
    }

    public void Fail(string jobId, string error)
    {
        if (_jobs.TryGetValue(jobId, out var job))
        {
            job.Status = "error";
            job.Error = error;
            job.CompletedAt = DateTime.UtcNow;
        }
    }

    public AiJob? Get(string jobId) => _jobs.TryGetValue(jobId, out var job) ? job : null;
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
