// Stand-in for the maker's other upgrader, LightningUpgrade (KC2153/VIIP-PE devices), whose upgrade protocol
// is not in this code base: the members 005's MainFrame calls. The window reports the upgrade as not done
// (UpdateResultEvent(false, ...)) as soon as it is shown, and closes.
using System;
using System.Windows;

namespace LightningUpgrade
{
    /// <summary>Device answer to the KC2153 search (JSON payload).</summary>
    public class DevInfo
    {
        public string ipAddress { get; set; }
        public string deviceType { get; set; }
        public string softwareVersion { get; set; }
        public string macAddress { get; set; }
    }

    public class MainWindow : Window, IDisposable
    {
        public static string DeviceSingleIP, UpdateFilePath, DefaultDevType, BingLocalIP;
        public static bool Is_Auto_Update;
        public event Action<bool, string> UpdateResultEvent;
        public event Action CancelEvent;

        public MainWindow()
        {
            Width = 400; Height = 120;
            Loaded += (s, e) =>
            {
                UpdateResultEvent?.Invoke(false, "LightningUpgrade is not part of this build: " + DeviceSingleIP + " was not upgraded");
                Close();
            };
        }

        public void SetTitle(string title) { Title = title; }

        public void Dispose() { }
    }
}
