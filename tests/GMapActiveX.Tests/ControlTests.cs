/*
 * Drives the map control only through its COM interfaces, as an ActiveX host would, and checks
 * what each call does to the map's markers, the device file, the registry and the returned
 * HRESULTs. Each test uses the hosted control and the helpers of HostedControl. A device file is
 * written with a client name and rows of tag, latitude, longitude and name, which the assertions
 * read back as marker tooltips and positions.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using GMap.NET.MapProviders;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using ObriNix;
using Xunit;

namespace GMapActiveX.Tests
{
    /// <summary>
    /// The control's COM interface, called as its host calls it
    /// </summary>
    public class ControlTests : HostedControl
    {
        /// <summary>
        /// Seen through AxGmapActiveXCtrl, so calls reach the interface members that a container
        /// would call.
        /// </summary>
        private AxGmapActiveXCtrl Com => Ctrl;

        [Fact]
        public void LoadJsonData_ShowsOneMarkerPerDevice_EachTimeTheFileIsLoaded()
        {
            string file = DataFile("ObriNix", new object[] { 1, 31.2304, 121.4737, "Shanghai" }, new object[] { 2, 39.9055, 116.3975, "Beijing" }, new object[] { 3, 23.1491, 113.2571, "Guangzhou" });

            // Loading the same file twice still leaves three markers in file order, so a load
            // replaces the markers instead of adding to them.
            for (int load = 0; load < 2; load++)
            {
                Assert.True(Com.LoadJsonData(file));
                Assert.Equal(new[] { "Shanghai", "Beijing", "Guangzhou" }, Markers.Select(m => m.ToolTipText));
            }
            Assert.Equal(39.9055, Marker(2).Position.Lat);
        }

        [Fact]
        public void LoadJsonData_RefusesAnUnknownClientAndAMissingPath()
        {
            // A file whose client name is not ObriNix is refused and adds no marker.
            Assert.False(Com.LoadJsonData(DataFile("Someone", new object[] { 1, 31.2, 121.4, "Shanghai" })));
            Assert.Empty(Markers);

            bool loaded = true;
            // The lambda keeps the result so it can be checked after the helper has run; here the
            // helper must count one.
            Assert.Equal(1, ClosingBoxes(() => loaded = Com.LoadJsonData("/no/such/devices.json")));
            Assert.False(loaded);
        }

        [Fact]
        public void AddMarkerByLatLng_AddsANewTag_AndMovesAndRenamesATagOnTheMap()
        {
            Assert.True(Com.AddMarkerByLatLng(11, 31.2, 121.4, "Pump"));
            // The second call reuses tag 11, so it moves and renames the one marker instead of
            // adding a second.
            Assert.True(Com.AddMarkerByLatLng(11, 39.9, 116.4, "Valve"));

            GMapMarker marker = Assert.Single(Markers);
            Assert.Equal("Valve", marker.ToolTipText);
            Assert.Equal(39.9, marker.Position.Lat);
            Assert.Equal(116.4, marker.Position.Lng);
        }

        [Fact]
        public void RemoveMarker_RemovesOnce_AndTheTagAddedAgainIsOnTheMap()
        {
            Com.AddMarkerByLatLng(12, 31.2, 121.4, "Pump");

            Assert.True(Com.RemoveMarker(12));
            Assert.Empty(Markers);
            // The tag is already gone, so a second removal reports false.
            Assert.False(Com.RemoveMarker(12));

            Assert.True(Com.AddMarkerByLatLng(12, 39.9, 116.4, "Valve"));
            Assert.Equal("Valve", Assert.Single(Markers).ToolTipText);
        }

        [Fact]
        public void UpdateMarkerInfo_SetsTheTooltipAndTheColourImage_AndRefusesAnUnknownTag()
        {
            Com.AddMarkerByLatLng(13, 31.2, 121.4, "Pump");
            // Expected colours by img: 0 red, 1 green, 2 blue, 3 yellow, and 4 blue again.
            Color[] colours = { Color.FromArgb(255, 0, 0), Color.FromArgb(0, 128, 0), Color.FromArgb(0, 0, 255), Color.FromArgb(255, 255, 0), Color.FromArgb(0, 0, 255) };

            for (int img = 0; img < colours.Length; img++)
            {
                Assert.True(Com.UpdateMarkerInfo(13, "running", img));
                Assert.Equal(colours[img].ToArgb(), ((Bitmap)((GMapMarkerImage)Marker(13)).Images).GetPixel(5, 5).ToArgb());
            }
            // Info follows the name after a line of 24 dashes, and each update replaces the
            // previous info rather than stacking it.
            Assert.Equal("Pump\n------------------------\nrunning", Marker(13).ToolTipText);

            // Empty info leaves the name alone, and img, left out, is 0.
            Assert.True(Com.UpdateMarkerInfo(13, string.Empty));
            Assert.Equal("Pump", Marker(13).ToolTipText);
            Assert.False(Com.UpdateMarkerInfo(99999, "running"));
        }

        [Fact]
        public void SetMarkerTooltipMode_SetsTheModeOfEveryMarker()
        {
            Com.AddMarkerByLatLng(14, 31.2, 121.4, "Pump");
            Com.AddMarkerByLatLng(15, 39.9, 116.4, "Valve");

            // Numbers 0, 1 and 2 follow the enum order OnMouseOver, Never, Always.
            foreach (var mode in new[] { (0, MarkerTooltipMode.OnMouseOver), (1, MarkerTooltipMode.Never), (2, MarkerTooltipMode.Always) })
            {
                Com.SetMarkerTooltipMode(mode.Item1);
                Assert.All(Markers, m => Assert.Equal(mode.Item2, m.ToolTipMode));
            }
        }

        [Fact]
        public void SetMapProvider_PicksTheNumbersProvider_AndAMapForAnUnknownNumber()
        {
            // AMap is in use before any call, and an unknown number such as 42 falls back to it.
            Assert.Same(AMapProvider.Instance, Map.MapProvider);

            Com.SetMapProvider(5);
            Assert.Same(OpenStreetMapProvider.Instance, Map.MapProvider);

            Com.SetMapProvider(42);
            Assert.Same(AMapProvider.Instance, Map.MapProvider);
        }

        [Fact]
        public void LatLngForeColor_ReadsTheNumberSet_AndMinusOneForAnUnknownOne()
        {
            Com.LatLngForeColor = 2;
            Assert.Equal(2, Com.LatLngForeColor);

            Com.LatLngForeColor = 7;
            // 7 is no known colour number, so the getter reads back -1.
            Assert.Equal(-1, Com.LatLngForeColor);
        }

        [Fact]
        public void HideSearchToolBar_HidesOnTrue_AndShowsOnFalse_InFrontOfTheMap()
        {
            Com.HideSearchToolBar(false);
            Assert.True(Com.SearchBarVisible);
            // Child index 0 is the front of the z-order, so the search bar lies over the map.
            Assert.Equal(0, Ctrl.Controls.GetChildIndex(Field<System.Windows.Forms.ToolStrip>("SearchTool")));

            Com.HideSearchToolBar(true);
            Assert.False(Com.SearchBarVisible);
        }

        [Fact]
        public void LanguagesVisibleAndEnabled_AreSetThroughTheInterface()
        {
            Com.LANGUAGES = 0;
            Com.Visible = false;
            Com.Enabled = false;

            // The interface setters change the control's own properties.
            Assert.Equal(0u, Ctrl.LANGUAGES);
            Assert.False(Ctrl.Visible);
            Assert.False(Ctrl.Enabled);
        }

        [Fact]
        public void ModifyJsonData_SavesTheDevicesNewValues_AndLeavesTheOthers()
        {
            string file = DataFile("ObriNix", new object[] { 21, 31.2, 121.4, "Shanghai" }, new object[] { 22, 39.9, 116.4, "Beijing" });
            Com.LoadJsonData(file);

            // Address is saved as the DeviceName field, and the device is picked by tag 22.
            GMapActiveXCtrl.MarkerItemInfo item = new GMapActiveXCtrl.MarkerItemInfo(22) { Lat = 22.5, Lng = 114.1, TagName = "Valve", Address = "Shenzhen", Info = "open" };
            Assert.True(Com.ModifyJsonData(item));

            JArray devices = (JArray)JObject.Parse(File.ReadAllText(file))["DevicesList"];
            // The first device keeps its name and position, so only the matching row is rewritten.
            Assert.Equal("Shanghai", (string)devices[0]["DeviceName"]);
            Assert.Equal(31.2, (double)devices[0]["Lat"]);
            Assert.Equal(new object[] { 22.5, 114.1, "Valve", "Shenzhen", "open" }, new object[] { (double)devices[1]["Lat"], (double)devices[1]["Lng"], (string)devices[1]["TagName"], (string)devices[1]["DeviceName"], (string)devices[1]["Info"] });
        }

        [Fact]
        public void RegisterThenUnregister_WritesAndRemovesTheActiveXKeys()
        {
            // Writing under HKEY_CLASSES_ROOT needs the rights to change it, so this test needs
            // them too.
            string clsid = @"CLSID\{71F0DF05-1722-448D-BA72-1D520263ADF6}\";

            GMapActiveXCtrl.Register(typeof(GMapActiveXCtrl));
            Assert.NotNull(Registry.ClassesRoot.OpenSubKey(clsid + "Control"));
            Assert.NotNull(Registry.ClassesRoot.OpenSubKey(clsid + "MiscStatus"));
            Assert.Equal("{4d3b1c02-af7b-46b3-971c-a03ab0b70b29}", Registry.ClassesRoot.OpenSubKey(clsid + "TypeLib").GetValue(string.Empty));
            // The Version value holds only the assembly's major and minor numbers.
            Assert.Equal("1.0", Registry.ClassesRoot.OpenSubKey(clsid + "Version").GetValue(string.Empty));

            GMapActiveXCtrl.Unregister(typeof(GMapActiveXCtrl));
            Assert.All(new[] { "Control", "MiscStatus", "TypeLib", "Version" }, key => Assert.Null(Registry.ClassesRoot.OpenSubKey(clsid + key)));
        }

        [Fact]
        public void InterfaceSafetyOptions_AreSafeForScriptingAndData_AndRefuseAnUnknownInterface()
        {
            IObjectSafety safety = Ctrl;
            // The standard interface ids of IDispatch and IPersistStream.
            Guid dispatch = new Guid("00020400-0000-0000-C000-000000000046");
            Guid persistStream = new Guid("00000109-0000-0000-C000-000000000046");
            Guid unknown = Guid.NewGuid();
            int supported = 0, enabled = 0;

            Assert.Equal(0, safety.GetInterfaceSafetyOptions(ref dispatch, ref supported, ref enabled));
            // For IDispatch both safety bits are supported (3), and only safe for untrusted
            // callers (1) is on; for IPersistStream only safe for untrusted data (2) is on.
            Assert.Equal((3, 1), (supported, enabled));
            Assert.Equal(0, safety.GetInterfaceSafetyOptions(ref persistStream, ref supported, ref enabled));
            Assert.Equal(2, enabled);
            // 0x80004002 is E_NOINTERFACE and 0x80004005 is E_FAIL: an unknown interface is
            // refused, and a bit that does not match the interface fails.
            Assert.Equal(unchecked((int)0x80004002), safety.GetInterfaceSafetyOptions(ref unknown, ref supported, ref enabled));

            Assert.Equal(0, safety.SetInterfaceSafetyOptions(ref dispatch, 1, 1));
            Assert.Equal(unchecked((int)0x80004005), safety.SetInterfaceSafetyOptions(ref dispatch, 2, 2));
            Assert.Equal(0, safety.SetInterfaceSafetyOptions(ref persistStream, 2, 2));
            Assert.Equal(unchecked((int)0x80004005), safety.SetInterfaceSafetyOptions(ref persistStream, 1, 1));
            Assert.Equal(unchecked((int)0x80004002), safety.SetInterfaceSafetyOptions(ref unknown, 1, 1));
        }
    }
}
