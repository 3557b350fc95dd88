/*
 * Drives the hosted map control the way a user would and checks what follows: clicks and pointer
 * moves on the map, right-click menu choices on a marker, and the arrow button on the search bar.
 * Each test sets up state through the control's API, triggers input through the protected mouse
 * handlers or PerformClick, then reads the recorded event strings, the marker's properties or
 * private controls fetched by field name.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GMap.NET.WindowsForms;
using Xunit;

namespace GMapActiveX.Tests
{
    /// <summary>
    /// What a person does with the mouse on the map and on the search bar
    /// </summary>
    public class MapTests : HostedControl
    {
        // One marker, so that the map is centred on its point; its image stands just above the centre
        private (int X, int Y) OnTheMarker()
        {
            Ctrl.AddMarkerByLatLng(31, 31.2304, 121.4737, "Pump");
            // The pixel is 10 above the exact centre, so the click lands on the marker's image
            // rather than on its anchor point.
            return (Map.Width / 2, Map.Height / 2 - 10);
        }

        private void RightClickTheMarkerAndChoose(string menuItem)
        {
            var (x, y) = OnTheMarker();
            Mouse("OnMouseClick", MouseButtons.Right, x, y);
            // The menu item is clicked straight after the right-click, so it acts on the marker
            // that the right-click hit.
            Field<ToolStripMenuItem>(menuItem).PerformClick();
            // Closing the menu leaves the next right-click to open it from a closed state, which
            // matters when this helper runs several times in one test.
            Field<ContextMenuStrip>("RightContextMenu").Close();
        }

        [Fact]
        public void LeftClick_OnAMarkerRaisesMarkerClicked_OnTheMapMouseClick()
        {
            var (x, y) = OnTheMarker();

            Mouse("OnMouseClick", MouseButtons.Left, x, y);
            // A left click on a marker reports the marker's id with -1 as the second value; the
            // menu items below report 0 and 1.
            Assert.Equal("MarkerClicked(31, -1)", Events.First());

            Events.Clear();
            // The bottom-left corner is far from the centred marker, so the only expected event is
            // a plain MouseClick.
            Mouse("OnMouseClick", MouseButtons.Left, 10, Map.Height - 10);
            Assert.Equal(new[] { "MouseClick" }, Events);
        }

        [Fact]
        public void MouseMove_ShowsTheCoordinatesOfThePointUnderThePointer()
        {
            OnTheMarker();

            // The centre pixel is the marker's point, because the map centres on it, so the label
            // must show those coordinates to four decimals.
            Mouse("OnMouseMove", MouseButtons.None, Map.Width / 2, Map.Height / 2);

            // The pattern accepts no minus sign, which holds for this point, and the numbers are
            // parsed with the invariant culture so a comma-decimal locale cannot break them.
            Match shown = Regex.Match(Field<Label>("Coordinates").Text, @"^Coordinates: \{Lat=([\d.]+), Lng=([\d.]+)\}$");
            Assert.True(shown.Success, Field<Label>("Coordinates").Text);
            Assert.Equal(31.2304, double.Parse(shown.Groups[1].Value, CultureInfo.InvariantCulture), 4);
            Assert.Equal(121.4737, double.Parse(shown.Groups[2].Value, CultureInfo.InvariantCulture), 4);
        }

        [Theory]
        [InlineData("onMouseOverToolStripMenuItem", MarkerTooltipMode.OnMouseOver)]
        [InlineData("alwaysToolStripMenuItem", MarkerTooltipMode.Always)]
        [InlineData("neverToolStripMenuItem", MarkerTooltipMode.Never)]
        public void RightClickMenu_TooltipModeItemSetsThatMarkersMode(string menuItem, MarkerTooltipMode mode)
        {
            Ctrl.SetMarkerTooltipMode(mode == MarkerTooltipMode.Always ? 1 : 2);

            // Whatever starting mode was set above, choosing the menu item must leave the marker
            // in the mode that the item names.
            RightClickTheMarkerAndChoose(menuItem);

            Assert.Equal(mode, Marker(31).ToolTipMode);
        }

        [Fact]
        public void RightClickMenu_HmiAndMqttRaiseMarkerClicked_CancelRaisesNothing()
        {
            RightClickTheMarkerAndChoose("hmiSettings");
            RightClickTheMarkerAndChoose("mqttSettings");
            RightClickTheMarkerAndChoose("cancelMenuItem");
            // Only two events are expected, so clicking an item after Cancel, with no fresh
            // right-click, must raise nothing.
            Field<ToolStripMenuItem>("hmiSettings").PerformClick();

            // MouseClick events are filtered out, so the assertion holds whether or not the
            // right-clicks also raise one.
            Assert.Equal(new[] { "MarkerClicked(31, 0)", "MarkerClicked(31, 1)" }, Events.Where(e => e != "MouseClick"));
        }

        [Fact]
        public void ArrowButton_FoldsTheSearchBar_AndUnfoldsIt()
        {
            Ctrl.SearchBarVisible = true;
            ToolStripItem[] items = { Field<ToolStripTextBox>("AddressToSearch"), Field<ToolStripButton>("SearchBTN"), Field<ToolStripComboBox>("SearchResults"), Field<ToolStripButton>("SetMarker") };

            Field<ToolStripButton>("ToolBarControl").PerformClick();
            // The first click hides all four items and the second click shows them again.
            Assert.All(items, item => Assert.False(item.Visible));

            Field<ToolStripButton>("ToolBarControl").PerformClick();
            Assert.All(items, item => Assert.True(item.Visible));
        }
    }
}
