/*
 * Runs, when started with -mgs, as a single background mouse-gesture listener. A mouse hook
 * records where and when a button goes down and up, and a quick drag of more than 200 pixels to
 * the left while a desktop or taskbar window has focus starts another copy of a watched running
 * process's executable. The press and release handlers share the static position and time fields,
 * so each release is measured against the latest press.
 */
using MouseKeyboardLibrary;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace MHook
{
    class Program
    {
        /// <summary>
        /// StartHook subscribes the handlers and starts this hook; ReleaseHook reverses both.
        /// </summary>
        private static MouseHook _mouseHook = new MouseHook();
        private static Models.Position _startPos = new Models.Position();
        private static Models.Position _endPos = new Models.Position();
        private static DateTime _mouseDownTime;
        private static DateTime _mouseUpTime;

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        // GetClassName函数，用于获取窗口类名
        [DllImport("user32.dll")]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        /// <summary>
        /// Without the -mgs argument nothing is started and the program returns at once.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Contains("-mgs"))
            {
                // Runs before the hook starts, so an older instance is ended first.
                CheckIsKillProcess();

                Thread thread = new Thread(StartMouseHook);
                // A background thread cannot keep the process alive on its own; the endless sleep
                // loop below does that.
                thread.IsBackground = true;
                thread.Start();

                Console.WriteLine("鼠标钩子服务已开启！");
                while (true)
                {
                    Thread.Sleep(30000);
                }
            }
        }

        private static void StartMouseHook()
        {
            StartHook();

            // Keeps a message loop running on the thread that installed the hook.
            Application.Run();
        }


        private static void mouseHook_MouseUp(object sender, MouseEventArgs e)
        {
            _mouseUpTime = DateTime.Now;
            _endPos.X = e.X;
            _endPos.Y = e.Y;
            int diffX = _endPos.X - _startPos.X;
            int diffY = _endPos.Y - _startPos.Y;

            // Example: pressed at 0 ms and released at 350 ms counts as a hold and is ignored,
            // whatever the distance.
            if ((_mouseUpTime - _mouseDownTime).TotalMilliseconds > 300)
            {
                Console.WriteLine("按下超过300毫秒");
                return;
            }

            //动作快捷唤起
            if (IsDesktopActive())
            {
                ProcessMouseAction(diffX, diffY);
            }
        }

        private static void mouseHook_MouseDown(object sender, MouseEventArgs e)
        {
            _mouseDownTime = DateTime.Now;
            _startPos.X = e.X;
            _startPos.Y = e.Y;
        }

        /// <summary>
        /// 处理鼠标事件
        /// </summary>
        private static void ProcessMouseAction(int diffX, int diffY)
        {
            // Only "left" acts; "right" only logs, and "up", "down" and "" do nothing.
            string trajectory = GetTrajectory(diffX, diffY);

            if (trajectory == "right")
            {
                Console.WriteLine("右边");
            }
            else if (trajectory == "left")
            {
                Console.WriteLine("左边");
                //左边动作
                OpenApp();
            }
        }

        /// <summary>
        /// 获取鼠标拖动轨迹
        /// </summary>
        private static string GetTrajectory(int diffX, int diffY)
        {
            // The longer axis decides the direction and must exceed 200 pixels; equal distances
            // return "". Example: press at (600,400) and release at (350,450) give diffX -250 and
            // diffY 50, so 250 wins and passes 200, returning "left".
            int absDiffX = Math.Abs(diffX);
            int absDiffY = Math.Abs(diffY);
            if (absDiffX > absDiffY)
            {
                if (absDiffX > 200)
                    return diffX > 0 ? "right" : "left";
                else
                    return "";
            }
            else if (absDiffX < absDiffY)
            {
                if (absDiffY > 200)
                    return diffY > 0 ? "down" : "up";
                else
                    return "";
            }
            else { return ""; }
        }

        public static void OpenApp()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            // Only the first match's executable path is started again, and every returned Process
            // object is disposed afterwards.
            var list = Process.GetProcessesByName("东方中原智慧课堂");
            if (list.Length > 0)
            {
                try
                {
                    Process.Start(list[0].MainModule.FileName)?.Dispose();
                    Console.WriteLine("唤醒进程成功！");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("唤醒进程异常: " + ex.Message);
                }
                finally
                {
                    foreach (Process process in list)
                    {
                        process.Dispose();
                    }
                }
            }
            else
            {
                Console.WriteLine("进程不存在，不进行唤醒操作。");
                // When the watched process is missing, the hook is removed and the whole program
                // exits with code 0, so the elapsed time is printed only after a launch attempt.
                ReleaseHook();
                Environment.Exit(0);
            }
            Console.WriteLine(stopwatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// 开始鼠标事件监听
        /// </summary>
        public static void StartHook()
        {
            _mouseHook.MouseDown += mouseHook_MouseDown;
            _mouseHook.MouseUp += mouseHook_MouseUp;
            _mouseHook.Start();
        }

        /// <summary>
        /// 释放鼠标钩子
        /// </summary>
        public static void ReleaseHook()
        {
            _mouseHook.MouseDown -= mouseHook_MouseDown;
            _mouseHook.MouseUp -= mouseHook_MouseUp;
            _mouseHook.Stop();
        }

        /// <summary>
        /// 杀掉重复进程
        /// </summary>
        private static void CheckIsKillProcess()
        {
            Process current = Process.GetCurrentProcess();
            // Kills at most one other instance with the same name, the first found whose start
            // time is not later than this one's, then stops looking.
            foreach (Process process in Process.GetProcessesByName(current.ProcessName))
            {
                if (process.Id != current.Id)
                {
                    if ((process.StartTime - current.StartTime).TotalMilliseconds <= 0)
                    {
                        process.Kill();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 当前窗口是否处于桌面活跃状态
        /// </summary>
        private static bool IsDesktopActive()
        {
            // 获取当前活动窗口的句柄
            IntPtr activeWindow = GetForegroundWindow();
            // 获取活动窗口的类名
            StringBuilder className = new StringBuilder(256);
            // GetClassName returns the number of characters copied into the 256-character buffer;
            // zero means failure and counts as not on the desktop.
            if (GetClassName(activeWindow, className, className.Capacity) > 0)
            {
                string windowClass = className.ToString();
                // 桌面的类名通常为 Progman 或 WorkerW
                return windowClass == "Progman"
                    || windowClass == "WorkerW"
                    || windowClass == "Shell_TrayWnd"
                    || windowClass == "SysListView32"
                    || windowClass == "360DirectUICls";
            }

            return false;
        }
    }
}
