// Stand-in for Unity.Jobs: jobs run at once on the calling thread; JobHandle is always complete.
using Unity.Collections;

namespace Unity.Jobs
{
    public struct JobHandle
    {
        public bool IsCompleted => true;
        public void Complete() { }
        public static void CompleteAll(ref JobHandle a, ref JobHandle b) { }
        public static JobHandle CombineDependencies(JobHandle a, JobHandle b) => default;
        public static JobHandle CombineDependencies(JobHandle a, JobHandle b, JobHandle c) => default;
        public static JobHandle CombineDependencies(NativeArray<JobHandle> a) => default;
        public static void ScheduleBatchedJobs() { }
    }
    public interface IJob { void Execute(); }
    public interface IJobParallelFor { void Execute(int index); }
    public interface IJobFor { void Execute(int index); }
    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T job, JobHandle dep = default) where T : struct, IJob { job.Execute(); return dep; }
        public static void Run<T>(this T job) where T : struct, IJob => job.Execute();
    }
    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T job, int length, int batch, JobHandle dep = default) where T : struct, IJobParallelFor { for (int i = 0; i < length; i++) job.Execute(i); return dep; }
        public static void Run<T>(this T job, int length) where T : struct, IJobParallelFor { for (int i = 0; i < length; i++) job.Execute(i); }
    }
    public static class IJobForExtensions
    {
        public static JobHandle Schedule<T>(this T job, int length, JobHandle dep) where T : struct, IJobFor { for (int i = 0; i < length; i++) job.Execute(i); return dep; }
        public static JobHandle ScheduleParallel<T>(this T job, int length, int batch, JobHandle dep) where T : struct, IJobFor => Schedule(job, length, dep);
        public static void Run<T>(this T job, int length) where T : struct, IJobFor { for (int i = 0; i < length; i++) job.Execute(i); }
    }
}
