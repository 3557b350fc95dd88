namespace GMap.NET.WindowsForms.Markers
{
    using System.Drawing;

    /// <summary>
    /// A marker drawn as an image, whose point is at the bottom centre of the image
    /// </summary>
    public class GMapMarkerImage : GMapMarker
    {
        private Image image;

        public GMapMarkerImage(PointLatLng p, Image image)
            : base(p)
        {
            Images = image;
        }

        public Image Images
        {
            get { return image; }
            set
            {
                image = value;
                Size = value.Size;
                Offset = new Point(-Size.Width / 2, -Size.Height);
            }
        }

        public override void OnRender(Graphics g)
        {
            g.DrawImage(image, new Rectangle(LocalPosition, Size));
        }
    }
}
