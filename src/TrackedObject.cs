/*
 * Mutable record of one tracked object: position, angle, axis lengths, quality and two flags.
 * Every number starts at zero and every flag starts false.
 */
using System.Drawing;

namespace CamTraxAPIWrapper
{
    public class TrackedObject
    {
        public float X = 0;
        public float Y = 0;
        public float Z = 0;
        public float Angle = 0;
        public float LongAxis = 0;
        public float ShortAxis = 0;
        public float Quality = 0;
        public bool Active = false;
        public bool Visible = false;
        /// <summary>
        /// Starts transparent until a color is assigned.
        /// </summary>
        public Color OverlayColor = Color.Transparent;

    }

}
