/*
 * Gives chosen RecyclerView rows extra space below them. The constructor takes (position, space)
 * pairs, and for each row being laid out GetItemOffsets looks up the row's adapter position among
 * those pairs and uses the matching space as the bottom inset.
 */
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;

namespace Velrevel.droid.Classes
{
    /// <summary>
    /// Adds space below the rows at the given adapter positions.
    /// </summary>
    public class PharmaciesListVerticalSpaceItemDecoration : RecyclerView.ItemDecoration
    {
        private readonly (int position, int space)[] _spaces;

        public PharmaciesListVerticalSpaceItemDecoration(params (int position, int space)[] spaces)
        {
            _spaces = spaces;
        }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            var position = parent.GetChildAdapterPosition(view);
            foreach (var (p, space) in _spaces)
            {
                // Every match overwrites Bottom, so if a position appears twice, the last pair for
                // it wins. A detached view reports position -1 (NO_POSITION) and matches no pair
                // unless one uses -1.
                if (p == position)
                {
                    outRect.Bottom = space;
                }
            }
        }
    }
}
