/*
 * Keeps a cart badge on the options menu in step with the cart stored in the "restoreState" shared
 * preferences. OnCreateOptionsMenu inflates the menu and, through InitializeOptionsMenu, reads the
 * stored cart, so that setting CartProductsCount redraws the badge. SaveCart writes the cart plus
 * a productsCountChanged flag, and OnResume re-reads the cart when that flag is set. Menu items
 * open the cart, the profile or a fresh main screen.
 */
using System;
using Android.Views;
using Android.App;
using Android.Content;
using Android.Support.V7.App;
using Velrevel.droid.Classes;
using Android.Graphics.Drawables;
using Android.OS;
using Velrevel.shared;
using Velrevel.shared.Classes;
using Newtonsoft.Json;

namespace Velrevel.droid.Activities
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class CartProfileProgressBarTActivity : ProgressBarTActivity
    {
        protected IMenu _menu;
        protected IMenuItem _cartBut;
        private bool _menuIsInitialized;
        private bool _cartButIsFound;

        /// <summary>
        /// Setting this property does more than store the value: it also tries to redraw the badge
        /// on the cart menu item.
        /// </summary>
        public int CartProductsCount
        {
            get { return _cartProductsCount; }
            set { SetCartProductsCount(value); }
        }
        private int _cartProductsCount = 0;
        private bool _updateCartOnResume;

        /// <summary>
        /// Stores the count first, then checks each link from menu to item to icon. The badge is
        /// drawn only when all are present. Otherwise strLog collects which link was missing, and
        /// it is reported with the two menu flags. For example, a call before the menu exists
        /// reports "SetBagdeCount _menu == null False False".
        /// </summary>
        private void SetCartProductsCount(int cartProductsCount)
        {
            _cartProductsCount = cartProductsCount;

            string strLog = string.Empty;

            bool canSetBadge = false;
            if (_menu == null)
            {
                strLog += "_menu == null";
            }
            else
            {
                if (_cartBut == null)
                {
                    strLog += "_cartBut == null";
                    // When the item was not found at menu time, it is looked up again here and
                    // cached for later calls.
                    _cartBut = _menu.FindItem(Resource.Id.cartBut);
                    if (_cartBut == null)
                    {
                        strLog += "_cartBut2 == null";
                    }
                    else
                    {
                        strLog += "_cartBut found";
                    }
                }
                if (_cartBut != null)
                {
                    if (_cartBut.Icon == null)
                    {
                        strLog += "_cartBut.Icon == null";
                    }
                    else
                    {
                        if ((LayerDrawable)_cartBut.Icon == null)
                        {
                            strLog += "LayerDrawable == null";
                        }
                        else
                        {
                            canSetBadge = true;
                        }
                    }
                }
            }
            if (canSetBadge)
            {
                try
                {
                    // The badge is drawn only on API level 16 and above; below that, the count is
                    // stored but not shown. Errors while drawing are logged.
                    if ((int)Android.OS.Build.VERSION.SdkInt >= 16)
                    {
                        this.SetBadgeCount((LayerDrawable)_cartBut.Icon, _cartProductsCount);
                    }
                }
                catch (System.Exception ex)
                {
                    GAService.GetGASInstance().TrackAppException("SetBagdeCount " + ex.Message, ex);
                }
            }
            else
            {
                GAService.GetGASInstance().TrackAppException("SetBagdeCount " + strLog + " " + _menuIsInitialized.ToString() + " " + _cartButIsFound.ToString(), new Exception("SetBagdeCount"));
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The first resume is skipped and only arms later ones; the cart is first read when
            // the options menu is set up.
            if (!_updateCartOnResume)
            {
                _updateCartOnResume = true;
                return;
            }
            // On returning to the screen, the cart is re-read only when productsCountChanged has
            // been set, as SaveCart does.
            if (Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private).GetBoolean("productsCountChanged", false))
            {
                UpdateCartProductsCount();
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.main, menu);
            InitializeOptionsMenu(menu);

            return true;
        }

        protected virtual void InitializeOptionsMenu(IMenu menu)
        {
            _menu = menu;
            _menuIsInitialized = true;
            _cartBut = _menu.FindItem(Resource.Id.cartBut);
            // These two flags only feed the diagnostic message in SetCartProductsCount.
            _cartButIsFound = true;

            UpdateCartProductsCount();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.cartBut:
                    StartActivity(new Intent(this, typeof(CartActivity)));
                    return true;
                case Resource.Id.profileBut:
                    StartActivity(new Intent(this, typeof(UserProfileActivity)));
                    return true;
                case Resource.Id.velrevelUaImage:
                    // ClearTask together with NewTask drops the whole back stack, so the main
                    // screen becomes the only activity in the task.
                    StartActivity(new Intent(this, typeof(NewestMainActivity)).AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask));
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        protected void UpdateCartProductsCount()
        {
            var cart = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private).GetCart();
            // Assigns through the property, not the field, so the badge is redrawn.
            CartProductsCount = cart.ProductsCount;
        }

        /// <summary>
        /// Stores the cart, flags the change for the screens below and updates the badge.
        /// </summary>
        protected void SaveCart(Cart cart)
        {
            var editor = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private).Edit();
            editor.PutString("cart", JsonConvert.SerializeObject(cart));
            editor.PutBoolean("productsCountChanged", true);
            editor.Apply();
            UpdateCartProductsCount();
        }
    }
}
