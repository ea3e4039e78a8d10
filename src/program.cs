/*
 * Launches a list of programs one at a time and places each one's window at a configured position
 * and size. Main reads a JSON file into Config. exec then walks Config.exec in order and works out
 * each window's rectangle. It adds any per-program adjustment from the first Config.app entry
 * whose match text occurs in the executable path. startAndResize starts the process, waits, and
 * moves whichever window is in the foreground at that moment, using the Win32Api declarations.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace app {
    class Program {
        static void Main(string[] args) {
            Console.WriteLine("exec start");
            // With no command-line argument, the path is relative to the current working
            // directory.
            var jsonPath = (args.Length >= 1) ? args[0] : "config.json";
            Console.WriteLine("json path: " + jsonPath);
            var reader = new StreamReader(jsonPath);
            var jsonText = reader.ReadToEnd();
            reader.Close();
            var config = JsonConvert.DeserializeObject<Config>(jsonText);
            // Main is synchronous, so Wait blocks until every entry has been launched and placed.
            exec(config).Wait();
            Console.WriteLine("exec end");
        }

        static async Task exec(Config config) {
            var configExec = config.exec;
            var configApp = config.app;
            for (var i = 0; i < configExec.Count; ++i) {
                var ce = configExec[i];

                var path = ce.path ?? "";
                var arg = ce.arg ?? "";
                // An entry without a path is skipped but still uses up its index in the console
                // output.
                if (path.Length == 0) {
                    continue;
                }
                var appUniqueParam = getAppUniqueParam(configApp, path);
                // The coordinates are summed. For example, x=100, offsetX=10 and adjustX=-8 give
                // 102.
                int x = ce.x + ce.offsetX + appUniqueParam.x;
                int y = ce.y + ce.offsetY + appUniqueParam.y;
                // A zero or missing size means the default, so w=0 with adjustW=16 gives 816. An
                // exact zero width cannot be requested.
                int w = ((ce.w != 0) ? ce.w : 800) + appUniqueParam.w;
                int h = ((ce.h != 0) ? ce.h : 600) + appUniqueParam.h;
                // The wait times are in milliseconds, and zero again selects the default.
                int waitMove = (ce.waitMove != 0) ? ce.waitMove : 1500;
                int waitNext = (ce.waitNext != 0) ? ce.waitNext : 500;
                Console.WriteLine(i + ": " + path + " " + arg);
                // The entries are awaited one after another, so each window is placed before the
                // next program starts.
                await startAndResize(path, arg, waitMove, x, y, w, h, ce.z, waitNext);
            }
        }

        /// <summary>
        /// Returns an anonymous object typed as dynamic, holding the first matching entry's
        /// adjustments, or all zeros if nothing matches.
        /// </summary>
        static dynamic getAppUniqueParam(List<ConfigApp> configApp, string path) {
            int x = 0;
            int y = 0;
            int w = 0;
            int h = 0;
            for(var i = 0; i < configApp.Count; ++i) {
                var ca = configApp[i];
                var match = ca.match ?? "";
                // Empty patterns are skipped because an empty string is contained in every path.
                if (match.Length == 0) {
                    continue;
                }
                // This is a case-sensitive substring test on the path as written in the config.
                if (path.Contains(match) == false) {
                    continue;
                }
                x = ca.adjustX;
                y = ca.adjustY;
                w = ca.adjustW;
                h = ca.adjustH;
                // The first match wins, so earlier app entries take priority over later ones.
                break;
            }
            return new { x, y, w, h };
        }

        static async Task startAndResize(string path, string arg, int waitMove, int x, int y, int w, int h, string z, int waitNext) {
            var process = Process.Start(path, arg);
            // WaitForInputIdle is meant for processes with a message loop.
            process.WaitForInputIdle();
            await Task.Delay(waitMove);
            // The handle comes from the foreground window after the delay, not from the started
            // process.
            var handle = Win32Api.GetForegroundWindow();
            // Restoring first lets MoveWindow take effect on a window that was minimized or
            // maximized.
            Win32Api.ShowWindow(handle, Win32Api.SW_RESTORE);
            Win32Api.MoveWindow(handle, x, y, w, h, 1);
            if (z == "top") {
                // HWND_TOPMOST with flags 0 makes the window topmost and reapplies the same
                // position and size.
                Win32Api.SetWindowPos(handle, Win32Api.HWND_TOPMOST, x, y, w, h, 0);
            }
            // 画面再描画のために少し待つ
            await Task.Delay(waitNext);
        }
    }

    [JsonObject]
    class Config {
        /// <summary>
        /// 起動するプロセス
        /// </summary>
        [JsonProperty("exec")]
        public List<ConfigExec> exec { get; set; }

        /// <summary>
        /// ウインドウ設定
        /// </summary>
        [JsonProperty("app")]
        public List<ConfigApp> app { get; set; }
    }

    /// <summary>
    /// One program to start, with its placement and timing. Absent numbers deserialize as 0.
    /// </summary>
    [JsonObject]
    class ConfigExec {
        [JsonProperty("path")]
        public string path { get; set; }

        [JsonProperty("arg")]
        public string arg { get; set; }

        /// <summary>
        /// Added to x, so one base position can be shifted per entry.
        /// </summary>
        [JsonProperty("offsetX")]
        public int offsetX { get; set; }

        [JsonProperty("offsetY")]
        public int offsetY { get; set; }

        [JsonProperty("x")]
        public int x { get; set; }

        [JsonProperty("y")]
        public int y { get; set; }

        [JsonProperty("w")]
        public int w { get; set; }

        [JsonProperty("h")]
        public int h { get; set; }

        /// <summary>
        /// top: 最前面
        /// </summary>
        [JsonProperty("z")]
        public string z { get; set; }

        [JsonProperty("waitMove")]
        public int waitMove { get; set; }

        [JsonProperty("waitNext")]
        public int waitNext { get; set; }
    }

    /// <summary>
    /// A per-program correction chosen by matching text in the launched path.
    /// </summary>
    [JsonObject]
    class ConfigApp {
        [JsonProperty("match")]
        public string match { get; set; }

        [JsonProperty("adjustX")]
        public int adjustX { get; set; }

        [JsonProperty("adjustY")]
        public int adjustY { get; set; }

        [JsonProperty("adjustW")]
        public int adjustW { get; set; }

        [JsonProperty("adjustH")]
        public int adjustH { get; set; }
    }

    /// <summary>
    /// P/Invoke declarations for user32 window functions.
    /// </summary>
    class Win32Api {
        public const int SW_RESTORE = 9;
        /// <summary>
        /// The special insert-after value -1 places a window above all non-topmost windows.
        /// </summary>
        public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);

        /// <summary>
        /// 指定したウインドウの表示位置、大きさを変える
        /// </summary> 
        [DllImport("User32.Dll")]
        public static extern void MoveWindow(
            IntPtr hwnd,        //ウインドウのハンドル 
            int x,              //ウインドウの左上隅の新しいx座標
            int y,              //ウインドウの左上隅の新しいy座標
            int nWidth,         //ウインドウの新しい幅  
            int nHeight,        //ウインドウの新しい高さ 
            int bRepaint        //再描画 [true=する]
        );

        [DllImport("User32.Dll")]
        public static extern bool ShowWindow(
            IntPtr hwnd,
            int nCmdShow
        );

        [DllImport("User32.Dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("User32.Dll")]
        public static extern bool SetWindowPos(
            IntPtr hwnd,
            IntPtr hwndInsertAfter,
            int x,
            int y,
            int cx,
            int cy,
            int uFlags
        );
    }
}
