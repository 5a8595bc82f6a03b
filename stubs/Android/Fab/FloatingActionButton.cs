// Stand-in for Refractored.FloatingActionButton's Refractored.Fab: an image button with a size.
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Refractored.Fab
{
    public enum FabSize
    {
        Mini
    }

    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public FabSize Size { get; set; }
    }
}
