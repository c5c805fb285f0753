// The upkeep worker: the small program that owns QuasaLor's tray icon. A click opens the tray panel,
// its menu quits the app, and once every scan check interval it wakes the app for its chores. It
// runs beside the app, in the app's elevated/ folder, and leaves when the app sets its quit event.
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using QuasaLor.Core.Localization;
using QuasaLor.Core.Schedule;
using QuasaLor.Core.Settings;

namespace QuasaLor.Agent
{
    internal class Program
    {
        private const uint WmClose = 0x0010;
        private const uint WmTimer = 0x0113;
        private const uint WmLButtonUp = 0x0202;
        private const uint WmRButtonUp = 0x0205;
        /// <summary>The message the icon sends for clicks on it (WM_APP + 1).</summary>
        private const uint WmIcon = 0x8001;

        private const uint NimAdd = 0, NimDelete = 2;
        private const uint NifMessage = 0x1, NifIcon = 0x2, NifTip = 0x4;

        private const uint QuitItem = 1;

        private static readonly string SettingsPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuasaLor", "settings.json");

        /// <summary>
        /// Held in a field so the window procedure handed to RegisterClassW stays alive; a collected
        /// delegate would leave Win32 calling freed code.
        /// </summary>
        private static readonly WindowProc Proc = OnMessage;

        private static void Main()
        {
            // The quit event doubles as the one-instance marker: when it already exists, a worker
            // is running and this one leaves at once. It is held open until the process ends.
            var quit = new EventWaitHandle(false, EventResetMode.AutoReset, "Local\\QuasaLor.Agent.Quit", out var created);
            if (!created) return;

            var instance = GetModuleHandleW(null);
            var windowClass = new WindowClass { Proc = Proc, Instance = instance, ClassName = "QuasaLorTray" };
            RegisterClassW(ref windowClass);
            // A plain top-level window that is never shown: the tray panel finds it by its class
            // with FindWindowW, which does not see message-only windows.
            var window = CreateWindowExW(0, "QuasaLorTray", "QuasaLor", 0, 0, 0, 0, 0,
                IntPtr.Zero, IntPtr.Zero, instance, IntPtr.Zero);

            // The app's own icon when it lies beside the app, as its windows use; otherwise the
            // system's plain application icon.
            var iconPath = Path.Combine(AppContext.BaseDirectory, "..", "Assets", "QuasaLor.ico");
            var icon = File.Exists(iconPath)
                ? LoadImageW(IntPtr.Zero, iconPath, ImageIcon, 0, 0, LrLoadFromFile | LrDefaultSize)
                : LoadIconW(IntPtr.Zero, IdiApplication);

            // Id 1 on this window is how the tray panel asks for the icon's place.
            var data = new NotifyIconData
            {
                Size = Marshal.SizeOf<NotifyIconData>(),
                Window = window,
                Id = 1,
                Flags = NifMessage | NifIcon | NifTip,
                CallbackMessage = WmIcon,
                Icon = icon,
                Tip = "QuasaLor",
            };
            Shell_NotifyIconW(NimAdd, ref data);

            // The same lap as the running app's chores; the app decides what is due.
            SetTimer(window, 1, (uint)ScanSchedule.CheckInterval.TotalMilliseconds, IntPtr.Zero);

            // The wait runs on a background thread; the window is closed on its own thread.
            new Thread(() => { quit.WaitOne(); PostMessageW(window, WmClose, IntPtr.Zero, IntPtr.Zero); }) { IsBackground = true }.Start();

            while (GetMessageW(out var message, IntPtr.Zero, 0, 0) > 0)
                DispatchMessageW(ref message);

            Shell_NotifyIconW(NimDelete, ref data);
        }

        private static IntPtr OnMessage(IntPtr window, uint message, IntPtr wParam, IntPtr lParam)
        {
            switch (message)
            {
                // Without a version set, the icon's lParam is the mouse message itself.
                case WmIcon when (uint)lParam == WmLButtonUp:
                    // A running app takes the argument through its single instance and toggles the
                    // panel; a first start opens just the panel.
                    StartApp("--popover");
                    return IntPtr.Zero;
                case WmIcon when (uint)lParam == WmRButtonUp:
                    ShowMenu(window);
                    return IntPtr.Zero;
                case WmTimer:
                    StartApp("--wake");
                    return IntPtr.Zero;
                case WmClose:
                    PostQuitMessage(0);
                    return IntPtr.Zero;
            }
            return DefWindowProcW(window, message, wParam, lParam);
        }

        // The icon's menu, with its one item: quitting the app, and this worker with it.
        private static void ShowMenu(IntPtr window)
        {
            // Read at each opening, so the word follows the language chosen in the app's settings.
            L10n.Language = AppLanguage.Resolve(AppSettings.Load(SettingsPath).Language, CultureInfo.CurrentUICulture.Name);

            var menu = CreatePopupMenu();
            AppendMenuW(menu, 0, QuitItem, L10n.String("menubar.quit"));
            GetCursorPos(out var cursor);
            // The menu only closes on a click elsewhere when its window is in the foreground.
            SetForegroundWindow(window);
            var chosen = TrackPopupMenu(menu, TpmRightButton | TpmReturnCmd, cursor.X, cursor.Y, 0, window, IntPtr.Zero);
            DestroyMenu(menu);
            if (chosen != QuitItem) return;

            // The app listens for its quit event; with no app running there is only this worker
            // to end.
            if (EventWaitHandle.TryOpenExisting("Local\\QuasaLor.App.Quit", out var appQuit))
            {
                using (appQuit) { appQuit.Set(); }
            }
            PostQuitMessage(0);
        }

        // The app sits in the folder above this one; when it is missing or cannot be started, the
        // worker goes on without it.
        private static void StartApp(string argument)
        {
            var app = Path.Combine(AppContext.BaseDirectory, "..", "QuasaLor.exe");
            try { Process.Start(new ProcessStartInfo(app, argument) { UseShellExecute = false })?.Dispose(); }
            catch (Exception e) when (e is Win32Exception or InvalidOperationException) { }
        }

        // ---- Win32 ---------------------------------------------------------

        private const uint ImageIcon = 1;
        private const uint LrLoadFromFile = 0x10, LrDefaultSize = 0x40;
        private static readonly IntPtr IdiApplication = 32512;
        private const uint TpmRightButton = 0x2, TpmReturnCmd = 0x100;

        private delegate IntPtr WindowProc(IntPtr window, uint message, IntPtr wParam, IntPtr lParam);

        /// <summary>WNDCLASSW.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WindowClass
        {
            public uint Style;
            public WindowProc Proc;
            public int ClassExtra;
            public int WindowExtra;
            public IntPtr Instance;
            public IntPtr Icon;
            public IntPtr Cursor;
            public IntPtr Background;
            public string? MenuName;
            public string ClassName;
        }

        /// <summary>NOTIFYICONDATAW, field for field.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NotifyIconData
        {
            public int Size;
            public IntPtr Window;
            public uint Id;
            public uint Flags;
            public uint CallbackMessage;
            public IntPtr Icon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string? Tip;
            public uint State;
            public uint StateMask;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string? Info;
            public uint TimeoutOrVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string? InfoTitle;
            public uint InfoFlags;
            public Guid Item;
            public IntPtr BalloonIcon;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct Point
        {
            public int X, Y;
        }

        /// <summary>MSG.</summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Message
        {
            public IntPtr Window;
            public uint Id;
            public IntPtr WParam;
            public IntPtr LParam;
            public uint Time;
            public Point Cursor;
            public uint Private;
        }

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern IntPtr GetModuleHandleW(string? name);

        [DllImport("user32", CharSet = CharSet.Unicode)]
        private static extern ushort RegisterClassW(ref WindowClass windowClass);

        [DllImport("user32", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateWindowExW(uint exStyle, string className, string title, uint style,
            int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32")]
        private static extern IntPtr DefWindowProcW(IntPtr window, uint message, IntPtr wParam, IntPtr lParam);

        [DllImport("user32")]
        private static extern int GetMessageW(out Message message, IntPtr window, uint first, uint last);

        [DllImport("user32")]
        private static extern IntPtr DispatchMessageW(ref Message message);

        [DllImport("user32")]
        private static extern bool PostMessageW(IntPtr window, uint message, IntPtr wParam, IntPtr lParam);

        [DllImport("user32")]
        private static extern void PostQuitMessage(int exitCode);

        [DllImport("user32")]
        private static extern IntPtr SetTimer(IntPtr window, IntPtr id, uint milliseconds, IntPtr callback);

        [DllImport("user32", CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadImageW(IntPtr instance, string name, uint type, int width, int height, uint flags);

        [DllImport("user32")]
        private static extern IntPtr LoadIconW(IntPtr instance, IntPtr name);

        [DllImport("shell32", CharSet = CharSet.Unicode)]
        private static extern bool Shell_NotifyIconW(uint message, ref NotifyIconData data);

        [DllImport("user32")]
        private static extern IntPtr CreatePopupMenu();

        [DllImport("user32", CharSet = CharSet.Unicode)]
        private static extern bool AppendMenuW(IntPtr menu, uint flags, nuint id, string text);

        [DllImport("user32")]
        private static extern bool DestroyMenu(IntPtr menu);

        [DllImport("user32")]
        private static extern bool GetCursorPos(out Point point);

        [DllImport("user32")]
        private static extern bool SetForegroundWindow(IntPtr window);

        [DllImport("user32")]
        private static extern uint TrackPopupMenu(IntPtr menu, uint flags, int x, int y, int reserved,
            IntPtr window, IntPtr rect);
    }
}
