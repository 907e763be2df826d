using System.Diagnostics;

namespace MessageObject
{
    public class ProcessState
    {
        /// <summary>
        /// Ends every other process of that name, never the calling one.
        /// </summary>
        public static void KillProce(string name)
        {
            int self = Process.GetCurrentProcess().Id;
            foreach (Process p in Process.GetProcessesByName(name))
            {
                if (p.Id != self)
                {
                    p.Kill();
                }
            }
        }
    }
}
