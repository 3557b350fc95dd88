/*
 * Runs the search bar against a local place-search HTTP server, started once on a free loopback
 * port, and checks the result list and the markers shown on the map. Each search sets the URL
 * through an environment variable, types a keyword and clicks Search. The tests then pick results
 * or set a marker and compare the visible markers inside the view.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using GMap.NET;
using GMap.NET.WindowsForms;
using Xunit;

namespace GMapActiveX.Tests
{
    /// <summary>
    /// The search bar, asking the AMap place-search stand-in
    /// </summary>
    public class SearchTests : HostedControl
    {
        /// <summary>
        /// Lazy starts the server only once for all tests in the process, on a background thread so
        /// that it cannot keep the process alive.
        /// </summary>
        private static readonly Lazy<string> PlaceUrl = new Lazy<string>(() =>
        {
            int port = FreePort();
            new Thread(() => AMapPlaceServer.Program.Main(new[] { port.ToString() })) { IsBackground = true }.Start();
            // Tries to connect up to 50 times, 100 ms apart, so it waits about 5 s at most; after
            // that the URL is returned even if no connection succeeded.
            for (int tries = 0; tries < 50; tries++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            return "http://127.0.0.1:" + port + "/v3/place/text?";
        });

        private static int FreePort()
        {
            // Port 0 lets the OS pick an unused port; the listener is stopped at once so that the
            // port is free for the caller.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private ToolStripComboBox Results => Field<ToolStripComboBox>("SearchResults");

        private void Search(string keyword, string placeUrl)
        {
            // The variable is set before the click, so each search uses the URL that this test
            // gives.
            Environment.SetEnvironmentVariable("AMAP_PLACE_URL", placeUrl);
            Ctrl.SearchBarVisible = true;
            Field<ToolStripTextBox>("AddressToSearch").Text = keyword;
            Field<ToolStripButton>("SearchBTN").PerformClick();
            // Closes the drop-down list so it does not stay open into the next step.
            Results.DroppedDown = false;
        }

        // The visible markers that lie inside the map's view
        private GMapMarker[] Shown()
        {
            // The top-left pixel holds the greatest latitude and the smallest longitude of the
            // view, and the bottom-right pixel the opposite, which gives the bounds checked below.
            PointLatLng topLeft = Map.FromLocalToLatLng(0, 0), bottomRight = Map.FromLocalToLatLng(Map.Width, Map.Height);
            return Markers.Where(m => m.IsVisible && m.Position.Lat <= topLeft.Lat && m.Position.Lat >= bottomRight.Lat && m.Position.Lng >= topLeft.Lng && m.Position.Lng <= bottomRight.Lng).ToArray();
        }

        [Fact]
        public void Search_ListsThePlacesFound_ShowsTheChosenOne_AndMarkPutsAMarkerThere()
        {
            Search("Square", PlaceUrl.Value);
            Assert.Equal(new[] { "People's Square", "Tiananmen Square" }, Results.Items.Cast<string>());

            Results.SelectedIndex = 1;
            // Choosing a result shows exactly one visible marker in view, carrying that place's
            // name.
            Assert.Equal("Tiananmen Square", Assert.Single(Shown()).ToolTipText);

            Field<ToolStripButton>("SetMarker").PerformClick();
            GMapMarker marker = Assert.Single(Shown());
            // The marker set from result index 1 carries 1 as its Tag.
            Assert.Equal((1, "Tiananmen Square"), ((int)marker.Tag, marker.ToolTipText));
            Assert.Equal((39.9055, 116.3975), (marker.Position.Lat, marker.Position.Lng));

            Results.SelectedIndex = 0;
            // After choosing index 0, both the set marker and the new place are in view; sorting
            // descending puts "Tiananmen Square" first, so marker order does not matter.
            Assert.Equal(new[] { "Tiananmen Square", "People's Square" }, Shown().Select(m => m.ToolTipText).OrderByDescending(t => t));
        }

        [Fact]
        public void Search_ForAKeywordThatNothingMatches_ListsNothing_NotTheResultsBefore()
        {
            Search("Square", PlaceUrl.Value);
            Search("Eiffel", PlaceUrl.Value);

            // A search that finds nothing must clear the list, not keep the two earlier results.
            Assert.Empty(Results.Items);
        }

        [Fact]
        public void Search_ForAnEmptyKeyword_ShowsTheErrorBoxAndAsksNothing()
        {
            // No server answers at this port: asking it would throw
            Assert.Equal(1, ClosingBoxes(() => Search(string.Empty, "http://127.0.0.1:" + FreePort() + "/v3/place/text?")));

            // The list stays empty, because no request is made for an empty keyword.
            Assert.Empty(Results.Items);
        }
    }
}
