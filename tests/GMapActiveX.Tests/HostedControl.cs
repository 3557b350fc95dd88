using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GMap.NET.WindowsForms;
using Newtonsoft.Json.Linq;
using ObriNix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GMapActiveX.Tests
{
    /// <summary>
    /// The control as a host creates it: docked in a shown form, its map loaded, its events written down
    /// </summary>
    public abstract class HostedControl : IDisposable
    {
        protected readonly Form Host = new Form { ClientSize = new System.Drawing.Size(900, 650) };
        protected readonly GMapActiveXCtrl Ctrl = new GMapActiveXCtrl { Dock = DockStyle.Fill };
        protected readonly List<string> Events = new List<string>();

        protected HostedControl()
        {
            Ctrl.MarkerClicked += (tagId, op) => Events.Add($"MarkerClicked({tagId}, {op})");
            Ctrl.MouseClick += () => Events.Add("MouseClick");
            Host.Controls.Add(Ctrl);
            Host.Show();
            Application.DoEvents();
        }

        protected GMapControl Map => Field<GMapControl>("gmap");

        protected IList<GMapMarker> Markers => Field<GMapOverlay>("markersOverlay").Markers;

        protected T Field<T>(string name)
        {
            return (T)typeof(GMapActiveXCtrl).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Ctrl);
        }

        protected GMapMarker Marker(int tag)
        {
            return Markers.SingleOrDefault(m => (int)m.Tag == tag);
        }

        // A mouse event sent to the map control, as the window system sends it
        protected void Mouse(string handler, MouseButtons button, int x, int y)
        {
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Map, new object[] { new MouseEventArgs(button, 1, x, y, 0) });
        }

        // Runs the action, closing each box that it opens; gives how many it closed
        protected int ClosingBoxes(Action action)
        {
            int closed = 0;
            using (Timer timer = new Timer { Interval = 300 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != Host).ToList())
                    {
                        box.Close();
                        closed++;
                    }
                };
                timer.Start();
                action();
            }
            return closed;
        }

        // A data file as a host writes it, with devices given as TagID, Lat, Lng and DeviceName
        protected static string DataFile(string clientId, params object[][] devices)
        {
            string path = Path.GetTempFileName();
            JObject data = new JObject
            {
                ["ClientID"] = clientId,
                ["CtrlName"] = "MapActiveX",
                ["DevicesList"] = new JArray(devices.Select(d => new JObject { ["TagID"] = (int)d[0], ["Lat"] = (double)d[1], ["Lng"] = (double)d[2], ["DeviceName"] = (string)d[3] })),
            };
            File.WriteAllText(path, data.ToString());
            return path;
        }

        public void Dispose()
        {
            Host.Dispose();
        }
    }
}
