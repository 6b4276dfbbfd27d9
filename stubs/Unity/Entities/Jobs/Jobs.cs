// Stand-in for Unity.Jobs: jobs run at once on the calling thread; JobHandle is always complete.
namespace Unity.Jobs
{
    public struct JobHandle
    {
        /// <summary>
        /// Returns at once here, unlike Unity, where Complete blocks until the job and its
        /// dependencies finish.
        /// </summary>
        public void Complete() { }
    }
    public interface IJobParallelFor { void Execute(int index); }
}

namespace Unity.Jobs.LowLevel.Unsafe
{
    public static class JobsUtility { } // the project only names the namespace in a using
}
