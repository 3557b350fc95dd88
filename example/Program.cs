namespace ObriNix.Example
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// The shortest host that does what an ActiveX container does: it shows the control, calls it and listens to its events
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Form form = new Form { Text = "GMapActiveXCtrl example host", ClientSize = new Size(900, 650) };
            GMapActiveXCtrl map = new GMapActiveXCtrl { Dock = DockStyle.Fill };
            map.MarkerClicked += (tagId, op) => Console.WriteLine("MarkerClicked({0}, {1})", tagId, op);
            map.MouseClick += () => Console.WriteLine("MouseClick");
            form.Controls.Add(map);
            form.Shown += (sender, e) =>
            {
                map.SearchBarVisible = true;
                map.LoadJsonData(args[0]);
            };
            Application.Run(form);
        }
    }
}
