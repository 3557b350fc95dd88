// Stand-in for GMap.NET.WindowsForms: a map control that draws its markers and their tooltips on its empty tile colour,
// with no tiles, dragging or wheel zoom.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GMap.NET.MapProviders;
using GMap.NET.Projections;
using GMap.NET.WindowsForms.ToolTips;

namespace GMap.NET.WindowsForms
{
    public delegate void MarkerClick(GMapMarker item, MouseEventArgs e);

    public enum MarkerTooltipMode
    {
        OnMouseOver,
        Never,
        Always,
    }

    public enum HelperLineOptions
    {
        DontShow,
    }

    public enum ScaleModes
    {
        Integer,
    }

    public class GMapControl : UserControl
    {
        // Room that ZoomAndCenterMarkers keeps around the markers, so that their images show whole
        private const int MarkersMargin = 40;

        private GMapMarker hoveredMarker;

        public GMapControl()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Overlays.CollectionChanged += (sender, e) =>
            {
                foreach (GMapOverlay overlay in Overlays)
                {
                    overlay.Control = this;
                }
                Invalidate();
            };
        }

        public event MarkerClick OnMarkerClick;

        public ObservableCollection<GMapOverlay> Overlays { get; } = new ObservableCollection<GMapOverlay>();

        public GMapProvider MapProvider { get; set; }

        // The point at the centre of the control
        public PointLatLng Position { get; set; }

        /// <summary>
        /// Stored as given, unlike GMap.NET, whose control keeps Zoom between MinZoom and MaxZoom.
        /// </summary>
        public double Zoom { get; set; }

        public int MinZoom { get; set; }

        public int MaxZoom { get; set; }

        public Color EmptyTileColor { get; set; }

        // Only stored: nothing here loads tiles, drags or zooms by the wheel
        public bool DisableFocusOnMouseEnter { get; set; }
        public bool ShowCenter { get; set; }
        public MouseButtons DragButton { get; set; }
        public string CacheLocation { get; set; }
        public float Bearing { get; set; }
        public bool CanDragMap { get; set; }
        public bool GrayScaleMode { get; set; }
        public HelperLineOptions HelperLineOption { get; set; }
        public int LevelsKeepInMemmory { get; set; }
        public bool MarkersEnabled { get; set; }
        public bool MouseWheelZoomEnabled { get; set; }
        public MouseWheelZoomType MouseWheelZoomType { get; set; }
        public bool NegativeMode { get; set; }
        public bool PolygonsEnabled { get; set; }
        public int RetryLoadTile { get; set; }
        public bool RoutesEnabled { get; set; }
        public ScaleModes ScaleMode { get; set; }
        public Color SelectedAreaFillColor { get; set; }
        public bool ShowTileGridLines { get; set; }

        /// <summary>
        /// There is no geocoder here: the view stays as it is, and nothing is found
        /// </summary>
        public bool SetPositionByKeywords(string keys)
        {
            return false;
        }

        public PointLatLng FromLocalToLatLng(int x, int y)
        {
            MercatorProjection.FromLatLngToPixel(Position, Zoom, out double centerX, out double centerY);
            return MercatorProjection.FromPixelToLatLng(centerX + x - Width / 2.0, centerY + y - Height / 2.0, Zoom);
        }

        /// <summary>
        /// Centres the visible markers of the overlay, at the largest zoom that shows them all
        /// </summary>
        public bool ZoomAndCenterMarkers(string overlayId)
        {
            var points = Overlays.Where(o => o.Id == overlayId).SelectMany(o => o.Markers).Where(m => m.IsVisible).Select(m =>
            {
                MercatorProjection.FromLatLngToPixel(m.Position, 0, out double x, out double y);
                return (X: x, Y: y);
            }).ToList();
            if (points.Count == 0)
            {
                return false;
            }

            double left = points.Min(p => p.X), right = points.Max(p => p.X), top = points.Min(p => p.Y), bottom = points.Max(p => p.Y);
            Position = MercatorProjection.FromPixelToLatLng((left + right) / 2.0, (top + bottom) / 2.0, 0);
            Zoom = MaxZoom;
            while (Zoom > MinZoom && ((right - left) * Math.Pow(2, Zoom) > Width - 2 * MarkersMargin || (bottom - top) * Math.Pow(2, Zoom) > Height - 2 * MarkersMargin))
            {
                Zoom--;
            }
            Invalidate();
            return true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(EmptyTileColor);
            List<GMapMarker> markers = PlacedMarkers().ToList();
            foreach (GMapMarker marker in markers)
            {
                marker.OnRender(e.Graphics);
            }
            foreach (GMapMarker marker in markers)
            {
                if (marker.ToolTipMode == MarkerTooltipMode.Always || (marker.ToolTipMode == MarkerTooltipMode.OnMouseOver && marker == hoveredMarker))
                {
                    marker.ToolTip.OnRender(e.Graphics);
                }
            }
            base.OnPaint(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            GMapMarker marker = MarkerAt(e.Location);
            if (marker != hoveredMarker)
            {
                hoveredMarker = marker;
                Invalidate();
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            GMapMarker marker = MarkerAt(e.Location);
            if (marker != null)
            {
                OnMarkerClick?.Invoke(marker, e);
            }
            base.OnMouseClick(e);
        }

        // The visible markers of the visible overlays, each given its place on the control
        private IEnumerable<GMapMarker> PlacedMarkers()
        {
            MercatorProjection.FromLatLngToPixel(Position, Zoom, out double centerX, out double centerY);
            foreach (GMapMarker marker in Overlays.Where(o => o.IsVisibile).SelectMany(o => o.Markers).Where(m => m.IsVisible))
            {
                MercatorProjection.FromLatLngToPixel(marker.Position, Zoom, out double x, out double y);
                marker.LocalPosition = new Point((int)Math.Round(x - centerX + Width / 2.0) + marker.Offset.X, (int)Math.Round(y - centerY + Height / 2.0) + marker.Offset.Y);
                yield return marker;
            }
        }

        // The topmost marker under the point that takes clicks
        private GMapMarker MarkerAt(Point point)
        {
            return PlacedMarkers().LastOrDefault(m => m.IsHitTestVisible && new Rectangle(m.LocalPosition, m.Size).Contains(point));
        }
    }

    public class GMapOverlay
    {
        public GMapOverlay(string id)
        {
            Id = id;
            Markers.CollectionChanged += (sender, e) =>
            {
                foreach (GMapMarker marker in Markers)
                {
                    marker.Overlay = this;
                }
                Control?.Invalidate();
            };
        }

        public string Id { get; }

        /// <summary>
        /// Starts false here, so a new overlay stays hidden until this is set; in GMap.NET a new
        /// overlay starts visible.
        /// </summary>
        public bool IsVisibile { get; set; }

        public ObservableCollection<GMapMarker> Markers { get; } = new ObservableCollection<GMapMarker>();

        public GMapControl Control { get; internal set; }

        public void Clear()
        {
            Markers.Clear();
        }
    }

    public abstract class GMapMarker
    {
        private PointLatLng position;
        private string toolTipText;
        private MarkerTooltipMode toolTipMode;
        private bool isVisible = true;

        protected GMapMarker(PointLatLng pos)
        {
            position = pos;
            ToolTip = new GMapToolTip(this);
        }

        internal GMapOverlay Overlay { get; set; }

        /// <summary>
        /// Setting it here only redraws, and LocalPosition follows at the next paint or hit test;
        /// GMap.NET recomputes the marker's local position as soon as Position is set.
        /// </summary>
        public PointLatLng Position { get { return position; } set { Set(ref position, value); } }

        // The top left corner on the control, where the marker's point is at -Offset
        public Point LocalPosition { get; set; }

        public Size Size { get; set; }

        public Point Offset { get; set; }

        public object Tag { get; set; }

        public string ToolTipText { get { return toolTipText; } set { Set(ref toolTipText, value); } }

        public GMapToolTip ToolTip { get; set; }

        public MarkerTooltipMode ToolTipMode { get { return toolTipMode; } set { Set(ref toolTipMode, value); } }

        public bool IsVisible { get { return isVisible; } set { Set(ref isVisible, value); } }

        public bool IsHitTestVisible { get; set; } = true;

        public virtual void OnRender(Graphics g)
        {
        }

        // Sets a value that changes what the map shows, and has the map drawn again
        private void Set<T>(ref T field, T value)
        {
            field = value;
            Overlay?.Control?.Invalidate();
        }
    }
}

namespace GMap.NET.WindowsForms.ToolTips
{
    public class GMapToolTip
    {
        private readonly GMapMarker marker;

        public GMapToolTip(GMapMarker marker)
        {
            this.marker = marker;
        }

        /// <summary>
        /// Fill, Foreground and Stroke start null here, and OnRender draws with them, so they must
        /// be set before a tooltip shows; GMap.NET's tooltip starts with a default brush, pen and
        /// padding.
        /// </summary>
        public Brush Fill { get; set; }

        public Brush Foreground { get; set; }

        public Pen Stroke { get; set; }

        public Size TextPadding { get; set; }

        public StringFormat Format { get; } = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };

        /// <summary>
        /// The marker's tooltip text in a box at its upper right
        /// </summary>
        public virtual void OnRender(Graphics g)
        {
            if (string.IsNullOrEmpty(marker.ToolTipText))
            {
                return;
            }

            Size text = Size.Ceiling(g.MeasureString(marker.ToolTipText, SystemFonts.DefaultFont, 400, Format));
            Rectangle box = new Rectangle(marker.LocalPosition.X + marker.Size.Width, marker.LocalPosition.Y - text.Height - TextPadding.Height, text.Width + TextPadding.Width, text.Height + TextPadding.Height);
            g.FillRectangle(Fill, box);
            g.DrawRectangle(Stroke, box);
            g.DrawString(marker.ToolTipText, SystemFonts.DefaultFont, Foreground, new RectangleF(box.X + TextPadding.Width / 2f, box.Y + TextPadding.Height / 2f, text.Width, text.Height), Format);
        }
    }
}
