/*
 * Lists a reservation basket: position 0 is an info row for the pharmacy, and each later position
 * shows one bought product from `_boughtProducts` at index position - 1. The remove, plus and
 * minus buttons report their row's adapter position through events and change nothing themselves.
 * The caller changes data with the `...Changed` methods, which find a product by goods code and
 * refresh its row. Plus and minus button images reflect the quantity limits each time a row is
 * bound.
 */
using System;
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Velrevel.shared;
using Velrevel.shared.Classes;

namespace Velrevel.droid.Classes.Adapters
{
    public class PurchasesRecyclerAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Read only when binding the info row.
        /// </summary>
        private Pharmacy _pharmacy;
        /// <summary>
        /// Holds the caller's list itself, not a copy, so the `...Changed` methods edit objects the
        /// caller also holds.
        /// </summary>
        private List<BoughtProduct> _boughtProducts;

        public PurchasesRecyclerAdapter(Pharmacy pharmacy, List<BoughtProduct> boughtProducts)
        {
            _pharmacy = pharmacy;
            _boughtProducts = boughtProducts;
        }

        /// <summary>
        /// Each event carries the raw adapter position, header row included, so the product index
        /// is position - 1.
        /// </summary>
        public event EventHandler<int> RemoveButtonClick;
        public event EventHandler<int> DecreaseQuantityButtonClick;
        public event EventHandler<int> IncreaseQuantityButtonClick;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch(viewType)
            {
                case 0:
                    var infoView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.purchaseslistitem_info, parent, false);
                    return new InfoView(infoView)
                    {
                        PharmacyName = infoView.FindViewById<TextView>(Resource.Id.pharmacy_name),
                        PharmacyAddress = infoView.FindViewById<TextView>(Resource.Id.pharmacy_address)
                    };
                default:
                    var purchaseView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.purchaseslistitem_purchase, parent, false);
                    var removeButton = purchaseView.FindViewById<ImageButton>(Resource.Id.remove_button);
                    var increaseQuantityButton = purchaseView.FindViewById<ImageButton>(Resource.Id.purchaseslistitem_purchase_plusbutton);
                    var decreaseQuantityButton = purchaseView.FindViewById<ImageButton>(Resource.Id.purchaseslistitem_purchase_minusbutton);
                    return new PurchaseView(purchaseView, removeButton, OnRemoveButtonClick, increaseQuantityButton, OnIncreaseQuantityButtonClick, decreaseQuantityButton, OnDecreaseQuantityButtonClick)
                    {
                        DosageName = purchaseView.FindViewById<TextView>(Resource.Id.purchaseslistitem_purchase_dosage_name),
                        DosageProducer = purchaseView.FindViewById<TextView>(Resource.Id.purchaseslistitem_purchase_dosage_producer),
                        DosagePrice = purchaseView.FindViewById<TextView>(Resource.Id.purchaseslistitem_purchase_dosage_price),
                        Quantity = purchaseView.FindViewById<TextView>(Resource.Id.purchaseslistitem_purchase_quantity)
                    };
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewType = GetItemViewType(position);
            switch (viewType)
            {
                case 0: // Info view
                    var infoView = holder as InfoView;
                    infoView.PharmacyName.Text = _pharmacy.Name;
                    // The town-qualified address is used only when a town name is present;
                    // otherwise the plain address is shown.
                    if (!string.IsNullOrWhiteSpace(_pharmacy.TownName))
                    {
                        infoView.PharmacyAddress.Text = _pharmacy.FullTownAddress;
                    }
                    else
                    {
                        infoView.PharmacyAddress.Text = _pharmacy.Address;
                    }
                    break;
                default:
                    var item = holder as PurchaseView;
                    var actualIndex = position - 1; // -1 because we have to take into account the fact that we have the header at index 0
                    var purchase = _boughtProducts[actualIndex];
                    item.DosageName.Text = purchase.PharmacyGood.Name;
                    item.DosageProducer.Text = purchase.PharmacyGood.Producer;
                    item.Quantity.Text = purchase.Quantity.ToString();
                    // The price is rendered as HTML by `Price` and turned into styled text by
                    // `FromHtml`.
                    item.DosagePrice.TextFormatted = new Price(purchase.ReservePrice).ToHtmlString().FromHtml();
                    // Reaching `MaxQuantity` shows the inactive plus image, and a quantity of 1 or
                    // less shows the inactive minus image. Only the images change; the buttons
                    // still raise their events. Example: `Quantity` 2 and `MaxQuantity` 2 give
                    // inactive plus and active minus.
                    if (purchase.Quantity >= purchase.MaxQuantity)
                    {
                        item.IncreaseQuantityButton.SetImageResource(Resource.Drawable.ic_plus_inactive);
                    }
                    else
                    {
                        item.IncreaseQuantityButton.SetImageResource(Resource.Drawable.ic_plus);
                    }

                    if (purchase.Quantity <= 1)
                    {
                        item.DecreaseQuantityButton.SetImageResource(Resource.Drawable.ic_minus_inactive);
                    }
                    else
                    {
                        item.DecreaseQuantityButton.SetImageResource(Resource.Drawable.ic_minus);
                    }
                    break;
            }
        }

        public override int ItemCount => _boughtProducts.Count + 1; // +1 as an info view

        private void OnRemoveButtonClick(int position)
        {
            RemoveButtonClick?.Invoke(this, position);
        }

        private void OnDecreaseQuantityButtonClick(int position)
        {
            DecreaseQuantityButtonClick?.Invoke(this, position);
        }

        private void OnIncreaseQuantityButtonClick(int position)
        {
            IncreaseQuantityButtonClick?.Invoke(this, position);
        }

        /// <summary>
        /// Position 0 is the info row and everything else is a purchase, matching
        /// `OnCreateViewHolder`, which treats any type other than 0 as a purchase.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (position == 0)
            {
                return 0;
            }

            return 1;
        }

        public class InfoView : RecyclerView.ViewHolder
        {
            public TextView PharmacyName { get; set; }
            public TextView PharmacyAddress { get; set; }
            public InfoView(View view) : base(view) { }
        }

        /// <summary>
        /// Each button handler reads `AdapterPosition` at click time rather than at bind time, so
        /// it stays correct after rows move. That value can be -1 (`NO_POSITION`) if the holder is
        /// no longer attached.
        /// </summary>
        public class PurchaseView : RecyclerView.ViewHolder
        {
            public TextView DosageName { get; set; }
            public TextView DosageProducer { get; set; }
            public TextView DosagePrice { get; set; }
            public ImageButton RemoveButton { get; set; }
            public ImageButton IncreaseQuantityButton { get; set; }
            public TextView Quantity { get; set; }
            public ImageButton DecreaseQuantityButton { get; set; }

            public PurchaseView(View view, ImageButton removeButton, Action<int> removeListener, ImageButton increaseQuantityButton, Action<int> increaseQuantityListener,
                ImageButton decreaseQuantityButton, Action<int> decreaseQuantityListener) : base(view)
            {
                RemoveButton = removeButton;
                RemoveButton.Click += (o, e) => removeListener(base.AdapterPosition);

                IncreaseQuantityButton = increaseQuantityButton;
                IncreaseQuantityButton.Click += (o, e) => increaseQuantityListener(base.AdapterPosition);

                DecreaseQuantityButton = decreaseQuantityButton;
                DecreaseQuantityButton.Click += (o, e) => decreaseQuantityListener(base.AdapterPosition);
            }
        }

        /// <summary>
        /// Looks a product up by `RealCode` and sets both `Quantity` and `MaxQuantity` to the new
        /// value, so after rebinding the plus button shows inactive. Example: quantity 3 makes both
        /// 3, giving inactive plus and active minus. An unknown code does nothing. The +1 skips the
        /// info row.
        /// </summary>
        public void QuantityChanged(int goodsCode, int quantity)
        {
            var purchaseIndex = _boughtProducts.FindIndex(bp => bp.PharmacyGood.RealCode == goodsCode);
            if (purchaseIndex != -1)
            {
                _boughtProducts[purchaseIndex].Quantity = quantity;
                _boughtProducts[purchaseIndex].MaxQuantity = quantity;
                NotifyItemChanged(purchaseIndex + 1);
            }
        }

        /// <summary>
        /// Changes only the reserve price; the quantity limits stay as they are.
        /// </summary>
        public void PriceChanged(int goodsCode, double price)
        {
            var purchaseIndex = _boughtProducts.FindIndex(bp => bp.PharmacyGood.RealCode == goodsCode);
            if (purchaseIndex != -1)
            {
                _boughtProducts[purchaseIndex].ReservePrice = price;
                NotifyItemChanged(purchaseIndex + 1);
            }
        }

        /// <summary>
        /// Applies the quantity rule of `QuantityChanged` and the new price with a single row
        /// refresh.
        /// </summary>
        public void QuantityAndPriceChanged(int goodsCode, int quantity, double price)
        {
            var purchaseIndex = _boughtProducts.FindIndex(bp => bp.PharmacyGood.RealCode == goodsCode);
            if (purchaseIndex != -1)
            {
                _boughtProducts[purchaseIndex].Quantity = quantity;
                _boughtProducts[purchaseIndex].MaxQuantity = quantity;
                _boughtProducts[purchaseIndex].ReservePrice = price;
                NotifyItemChanged(purchaseIndex + 1);
            }
        }
    }
}
