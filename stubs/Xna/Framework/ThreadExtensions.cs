// Stands in for XNA 3.1 on the Xbox 360: Thread.SetProcessorAffinity (accepted; pins nothing).
namespace System.Threading
{
    public static class ThreadExtensions
    {
        public static void SetProcessorAffinity(this Thread thread, params int[] hardwareThreads)
        {
            if (thread == null)
            {
                throw new ArgumentNullException("thread");
            }
        }
    }
}
