/*
 * Draws a light grey divider at the bottom edge of each attached child, across the full
 * RecyclerView width. It paints in OnDrawOver, after the rows, so the line lies over their
 * content.
 */
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;

namespace Velrevel.droid.Classes
{
    /// <summary>
    /// A thin grey line under each row.
    /// </summary>
    public class SimpleDividerItemDecoration : RecyclerView.ItemDecoration
    {
        private readonly Paint _paint = new Paint();

        public SimpleDividerItemDecoration(Context context)
        {
            _paint.Color = new Color(unchecked((int)0xFFDDDDDD));
        }

        public override void OnDrawOver(Canvas c, RecyclerView parent, RecyclerView.State state)
        {
            // Only the children currently attached are visited, so lines are drawn for visible
            // rows alone. Because the Paint has the default stroke width of 0, each line is a
            // hairline.
            for (int i = 0; i < parent.ChildCount; i++)
            {
                var bottom = parent.GetChildAt(i).Bottom;
                c.DrawLine(0, bottom, parent.Width, bottom, _paint);
            }
        }
    }
}
