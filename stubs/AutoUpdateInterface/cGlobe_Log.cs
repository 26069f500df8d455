// Stand-in for the AutoUpdateInterface library (outside code that can't be had): its log helper.
// Error lines go to Trace and are appended to AutoUpdate.log in the current directory.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace AutoUpdateInterface
{
    public static class cGlobe_Log
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// 写一行错误日志：时间、级别、内容
        /// </summary>
        public static void Error(string message)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [ERROR] {1}", DateTime.Now, message);
            Trace.WriteLine(line);
            try
            {
                lock (_lock)
                {
                    File.AppendAllText(Path.Combine(Environment.CurrentDirectory, "AutoUpdate.log"), line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // 日志写不进去时不影响程序
            }
        }

        /// <summary>
        /// 调用者的方法名，形如 "Type.Method: "
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMethodInfo()
        {
            var method = new StackFrame(1, false).GetMethod();
            if (method == null)
                return string.Empty;
            string type = method.DeclaringType == null ? string.Empty : method.DeclaringType.FullName + ".";
            return type + method.Name + ": ";
        }
    }
}
