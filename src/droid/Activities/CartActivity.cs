/*
 * Shows the saved cart as a pager with one page per reserve, each titled with its pharmacy's name,
 * and lets the user change quantities, remove products or send a reserve. The cart is read from
 * shared preferences once in OnCreate and held in _cart. Every change is written back with
 * SaveCart. Each ReserveFragment's adapter events lead into ChangeQuantity and RemoveProduct, and
 * its button leads into SendReserve. SendReserve posts the reserve and, on success, drops it from
 * the cart; otherwise it applies the pharmacy's replies to the rows. ShowReserves rebuilds the
 * whole pager when a reserve leaves or rows are dropped.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Velrevel.droid.Classes;
using Velrevel.droid.Classes.Adapters;
using Velrevel.shared;
using Velrevel.shared.Classes;
using Fragment = Android.Support.V4.App.Fragment;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace Velrevel.droid.Activities
{
    /// <summary>
    /// The cart: one page per reserve (the products bought at one pharmacy), each sent to the
    /// pharmacy on its own.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class CartActivity : CartProfileProgressBarTActivity
    {
        /// <summary>
        /// The cart being edited, loaded in OnCreate; the Reserve objects handed to the fragments
        /// come from it, and SaveCart persists it after each change.
        /// </summary>
        private Cart _cart;
        private ViewPager _viewPager;
        private TextView _emptyText;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Cart);
            GAService.GetGASInstance().TrackAppPage("Cart");
            SetUpToolbar(Resource.String.cart);
            _progressBar = FindViewById<RelativeLayout>(Resource.Id.includedProgressBar1);
            _viewPager = FindViewById<ViewPager>(Resource.Id.cartViewPager);
            _emptyText = FindViewById<TextView>(Resource.Id.emptyListView);

            // Same "restoreState" preferences that SendReserve reads the user profile from.
            _cart = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private).GetCart();
            ShowReserves();
        }

        private void ShowReserves()
        {
            // A fresh adapter on every call, so the pager always reflects the cart's current
            // reserves instead of being patched page by page.
            var pagerAdapter = new CustomFragmentPagerAdapter(SupportFragmentManager);
            for (int i = 0; i < _cart.ReservesCount; i++)
            {
                // The fragment gets the Reserve itself, and the page title is that reserve's
                // pharmacy name.
                pagerAdapter.AddFragment(new ReserveFragment { Reserve = _cart.GetReserve(i) }, _cart.GetReserve(i).Pharmacy.Name);
            }
            _viewPager.Adapter = pagerAdapter;
            // With zero reserves the pager has no pages and only the empty text is visible.
            _emptyText.Visibility = _cart.ReservesCount == 0 ? ViewStates.Visible : ViewStates.Gone;
        }

        private void ChangeQuantity(Reserve reserve, PurchasesRecyclerAdapter adapter, int position, int change)
        {
            // The adapter position is one past the product index, as row 0 is the pharmacy.
            var product = reserve.BoughtProducts[position - 1];
            // Keeps the quantity within 1..MaxQuantity: at quantity 1 a -1 step would give 0 and
            // is ignored; at MaxQuantity a +1 step is ignored; nothing is saved then.
            if (product.Quantity + change < 1 || product.Quantity + change > product.MaxQuantity)
                return;
            product.Quantity += change;
            adapter.NotifyItemChanged(position);
            SaveCart(_cart);
        }

        private void RemoveProduct(Reserve reserve, PurchasesRecyclerAdapter adapter, int position)
        {
            // Same offset as in ChangeQuantity: position 1 is product 0.
            reserve.BoughtProducts.RemoveAt(position - 1);
            GAService.GetGASInstance().TrackAppEvent(GAEventCategory.RemoveBought, reserve.Pharmacy.SN.ToString());
            // When the last product goes, the whole reserve leaves the cart and its page must
            // disappear, so the pager is rebuilt; otherwise only the one row is removed from the
            // list.
            if (reserve.BoughtProducts.Count == 0)
            {
                _cart.Remove(reserve);
                GAService.GetGASInstance().TrackAppEvent(GAEventCategory.RemoveBoughtPharmacy, reserve.Pharmacy.SN.ToString());
                ShowReserves();
            }
            else
            {
                adapter.NotifyItemRemoved(position);
            }
            // Saved in both branches, after the in-memory change.
            SaveCart(_cart);
        }

        /// <summary>
        /// Sends one reserve to its pharmacy. The reply is the same document with a status for it
        /// and for each row; rows the pharmacy cannot give as asked come back with what it can.
        /// </summary>
        private async void SendReserve(Reserve reserve, PurchasesRecyclerAdapter adapter)
        {
            var pref = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private);
            // No saved profile means no logged-in user; the login screen opens and the reserve
            // stays in the cart unsent.
            var user = UserProfile.Load(pref);
            if (user == null)
            {
                StartActivity(new Intent(this, typeof(LogInActivity)));
                return;
            }
            if (!this.IsOnline())
            {
                this.ShowNoInternetDialog();
                return;
            }

            // A reserve with no Id gets a new one for this send; that same id is written into
            // every row's ID_ReserveDocDH. A user id that does not parse as a Guid is sent as
            // Guid.Empty.
            var document = new Reserve.AppReserveDocument
            {
                ID = reserve.Id == Guid.Empty ? Guid.NewGuid() : reserve.Id,
                BranchSerialNumber = reserve.Pharmacy.SN.ToString(),
                DateTimeCreated = DateTime.Now,
                DateTimeLastModified = DateTime.Now,
                Customer = user.Name,
                CustomerPhone = user.Phone,
                CustomerEmail = user.Email,
                ID_User = Guid.TryParse(user.Id, out Guid userGuid) ? userGuid : Guid.Empty,
                WebSource = "android"
            };
            // One document row per bought product, with the quantity chosen in the cart and the
            // price it was reserved at.
            foreach (var product in reserve.BoughtProducts)
            {
                document.Rows.Add(new Reserve.AppReserveDocumentRow
                {
                    ID_ReserveDocDH = document.ID,
                    GoodsCode = product.PharmacyGood.RealCode,
                    Goods_Name = product.PharmacyGood.Name,
                    Goods_Producer = product.PharmacyGood.Producer,
                    Qty = product.Quantity,
                    Price = product.ReservePrice
                });
            }

            // The progress bar is shown for the request and hidden on both the failure path and
            // the normal path below.
            ProgressBarVisibility = true;
            Reserve.AppReserveDocument answer;
            try
            {
                var json = await AndroidUrlBuilder.FetchWebRequestAsync(this, VelrevelUrlBuilder.Reserve(), pref.GetUserId(), JsonConvert.SerializeObject(document));
                answer = JsonConvert.DeserializeObject<Reserve.AppReserveDocument>(json.ToString());
            }
            catch (Exception ex)
            {
                // Any failure, whether the request or the JSON parsing, shows the no-internet
                // dialog and leaves the cart untouched.
                ProgressBarVisibility = false;
                this.ShowNoInternetDialog();
                GAService.GetGASInstance().TrackAppException("SendReserve", ex);
                return;
            }
            ProgressBarVisibility = false;

            // On success the reserve is removed and saved before the dialog opens, so it is gone
            // even if the dialog is dismissed; the message includes the reserve code from the
            // reply.
            if (answer.Status == Reserve.ReserveStatus_Success)
            {
                GAService.GetGASInstance().TrackAppEvent(GAEventCategory.ReserveSuccess, reserve.Pharmacy.SN.ToString());
                _cart.Remove(reserve);
                SaveCart(_cart);
                ShowReserves();
                var message = string.Format(Resources.GetString(Resource.String.reserve_success), answer.Code);
                new AlertDialog.Builder(this)
                    .SetMessage(message)
                    .SetPositiveButton(Resource.String.share, (o, e) =>
                    {
                        GAService.GetGASInstance().TrackAppEvent(GAEventCategory.ShareReserveCode, answer.Code.ToString());
                        // The share button sends the same success message as plain text through
                        // the system chooser.
                        var share = new Intent(Intent.ActionSend);
                        share.SetType("text/plain");
                        share.PutExtra(Intent.ExtraText, message);
                        StartActivity(Intent.CreateChooser(share, Resources.GetString(Resource.String.share)));
                    })
                    .SetNegativeButton(Resource.String.ok, (o, e) => { })
                    .Show();
                return;
            }

            // Each failing row is matched by goods code in the adapter and given the pharmacy's
            // shipped quantity, price or both; rows with any other status are left as they are.
            // QtyShip is cast to int.
            foreach (var row in answer.Rows)
            {
                if (row.RowStatus == Reserve.RowStatus_Fail_Quantity)
                {
                    adapter.QuantityChanged(row.GoodsCode, (int)row.QtyShip);
                    GAService.GetGASInstance().TrackAppEvent(GAEventCategory.ReserveFailQuantity, row.GoodsCode.ToString());
                }
                else if (row.RowStatus == Reserve.RowStatus_Fail_Price)
                {
                    adapter.PriceChanged(row.GoodsCode, row.PriceShip);
                    GAService.GetGASInstance().TrackAppEvent(GAEventCategory.ReserveFailPrice, row.GoodsCode.ToString());
                }
                else if (row.RowStatus == Reserve.RowStatus_Fail_QuantityAndPrice)
                {
                    adapter.QuantityAndPriceChanged(row.GoodsCode, (int)row.QtyShip, row.PriceShip);
                    GAService.GetGASInstance().TrackAppEvent(GAEventCategory.ReserveFailQuantityAndPrice, row.GoodsCode.ToString());
                }
            }
            // A product the pharmacy no longer has at all comes back with no quantity.
            if (reserve.BoughtProducts.RemoveAll(p => p.Quantity < 1) > 0)
            {
                // When every product was dropped the reserve leaves the cart; the pager is rebuilt
                // either way, since its rows changed.
                if (reserve.BoughtProducts.Count == 0)
                {
                    _cart.Remove(reserve);
                }
                ShowReserves();
            }
            // Saved even when no row was dropped, as quantities and prices may have been replaced;
            // the dialog tells the user the reserve changed.
            SaveCart(_cart);
            new AlertDialog.Builder(this)
                .SetMessage(Resource.String.reserve_changed)
                .SetPositiveButton(Resource.String.ok, (o, e) => { })
                .Show();
        }

        /// <summary>
        /// One reserve: the pharmacy row, its products and the button that sends them.
        /// </summary>
        public class ReserveFragment : Fragment
        {
            /// <summary>
            /// Set by ShowReserves when the fragment is created; OnCreateView reads it, so it must
            /// be set before the fragment is shown.
            /// </summary>
            public Reserve Reserve { get; set; }

            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                var view = inflater.Inflate(Resource.Layout.cart_page, container, false);
                // The fragment calls private CartActivity methods, so it only works hosted by
                // CartActivity.
                var cartActivity = (CartActivity)Activity;
                var adapter = new PurchasesRecyclerAdapter(Reserve.Pharmacy, Reserve.BoughtProducts);
                // Handlers pass the adapter position unchanged; ChangeQuantity and RemoveProduct
                // subtract one for the pharmacy row.
                adapter.IncreaseQuantityButtonClick += (o, position) => cartActivity.ChangeQuantity(Reserve, adapter, position, 1);
                adapter.DecreaseQuantityButtonClick += (o, position) => cartActivity.ChangeQuantity(Reserve, adapter, position, -1);
                adapter.RemoveButtonClick += (o, position) => cartActivity.RemoveProduct(Reserve, adapter, position);
                var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.purchasesRecyclerView);
                recyclerView.SetLayoutManager(new LinearLayoutManager(Activity));
                recyclerView.SetAdapter(adapter);
                view.FindViewById<Button>(Resource.Id.reserveButton).Click += (o, e) => cartActivity.SendReserve(Reserve, adapter);
                return view;
            }
        }
    }
}
