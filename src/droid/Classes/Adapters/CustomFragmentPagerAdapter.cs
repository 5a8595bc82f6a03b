/*
 * Supplies a fragment pager from two parallel lists. AddFragment appends a fragment and its tab
 * title together, so index i in each list belongs to the same page. GetItem, Count and the page
 * title all read by that index, and the title is wrapped in a Java string.
 */
using System.Collections.Generic;
using Android.Support.V4.App;
using Java.Lang;

namespace Velrevel.droid.Classes.Adapters
{
    public class CustomFragmentPagerAdapter : FragmentPagerAdapter
    {
        protected List<Fragment> _fragments = new List<Fragment>();
        protected List<string> _fragmentTitles = new List<string>();

        public CustomFragmentPagerAdapter(FragmentManager fm) : base(fm)
        {

        }

        public void AddFragment(Fragment fragment, string fragmentTitle)
        {
            _fragments.Add(fragment);
            _fragmentTitles.Add(fragmentTitle);
        }

        public override Fragment GetItem(int position)
        {
            return _fragments[position];
        }

        public override int Count => _fragments.Count;

        public override ICharSequence GetPageTitleFormatted(int position)
        {
            return new String(_fragmentTitles[position]);
        }
    }
}
