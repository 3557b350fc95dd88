/*
 * Declares the dual interface through which an ActiveX container calls the map control, and the
 * dispatch-only interface of the events the control raises back.
 */
namespace ObriNix
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The control's COM interface, called by its ActiveX container
    /// </summary>
    [Guid("BDEA4D76-B92B-4980-9160-8A9711E31828")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface AxGmapActiveXCtrl
    {
        bool Visible { get; set; }
        bool Enabled { get; set; }
        uint LANGUAGES { get; set; }
        int LatLngForeColor { get; set; }
        bool SearchBarVisible { get; set; }
        bool AddMarkerByLatLng(int tag, double Lat, double Lng, string tipInfo);
        bool RemoveMarker(int id);
        void HideSearchToolBar(bool hide);
        void SetMarkerTooltipMode(int mode);
        void SetMapProvider(int MapProvider);
        bool LoadJsonData(string JsonFilePath);
        bool ModifyJsonData(GMapActiveXCtrl.MarkerItemInfo mark);
        /// <summary>
        /// img may be left out and then is 0; the tests expect images 0 to 4 to be red, green,
        /// blue, yellow and blue.
        /// </summary>
        bool UpdateMarkerInfo(int tagId, string info, int img = 0);
        void ControlsMethod(ushort para);
    }

    /// <summary>
    /// The events that the control raises to its container
    /// </summary>
    [Guid("C09CDDB5-CC0E-4F8D-A68F-B868EAA48105")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface AxGmapActiveXCtrlEvents
    {
        /// <summary>
        /// Containers bind their event handlers by these DispIds, so they must keep their numbers.
        /// </summary>
        [DispId(1)]
        void MouseClick();

        [DispId(2)]
        void MarkerClicked(int tagId, int op);
    }
}
