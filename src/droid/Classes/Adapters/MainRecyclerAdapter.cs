/*
 * Shows saved medicine items and recent instructions as one scrolling list, with an optional
 * no-internet row on top. The constructor flattens both sections into `_mainObjects` as header
 * rows, item rows and an instructions footer, and every RecyclerView callback reads that list by
 * position. `GetItemViewType` turns each row's `MainObjectType` into the view type that
 * `OnCreateViewHolder` switches on. Row and remove-button clicks come back from the view holders
 * as positions, are mapped to rows and are raised as typed events. Removing items also edits the
 * list directly, dropping a section's header, and footer if it has one, when its last item goes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Velrevel.droid.Classes.ViewHolders;
using Velrevel.shared.Classes;
using Velrevel.shared.ListObjects;
using static Velrevel.shared.ListObjects.MainObject;

namespace Velrevel.droid.Classes.Adapters
{
    public class MainRecyclerAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// True while the no-internet row occupies position 0; only `ShowNoInternetView` and
        /// `HideNoInternetView` change it, together with the list.
        /// </summary>
        public bool ShowsNoInternetView { get; private set; }

        /// <summary>
        /// Rows in display order; an index in this list is the adapter position, so headers and
        /// footers count as positions too.
        /// </summary>
        private List<MainObject> _mainObjects = new List<MainObject>();
        /// <summary>
        /// One instance reused for every insert; its text is null because binding never reads text
        /// for this row type.
        /// </summary>
        private MainObject _noInternetObject = new MainObject(MainObjectType.NoInternetView, null);

        /// <summary>
        /// Items left in each section. `OnRemoveButtonClick` decrements these to detect when a
        /// section loses its last item and its header (and footer) must go too.
        /// </summary>
        private int _savedMedicineItemsCount;
        private int _recentInstructionsCount;

        public MainRecyclerAdapter(Context context, List<MedicineItem> savedMedicineItems,
            List<Instruction> recentInstructions)
        {
            _savedMedicineItemsCount = savedMedicineItems.Count;
            if (_savedMedicineItemsCount > 0)
            {
                _mainObjects.Add(new MainObject(MainObjectType.SectionHeaderDetail, context.GetString(Resource.String.MedicineArticles_Saved_Title)));
                foreach (var item in savedMedicineItems)
                {
                    _mainObjects.Add(new MainObject(item));
                }
            }

            _recentInstructionsCount = recentInstructions.Count;
            if (_recentInstructionsCount > 0)
            {
                // The instructions header takes the second header style only when a saved section
                // sits above it; otherwise it is the first header on screen.
                _mainObjects.Add(new MainObject(_savedMedicineItemsCount > 0 ? MainObjectType.SectionHeaderDetail2 : MainObjectType.SectionHeaderDetail,
                    context.GetString(Resource.String.Main_RecentInstructions)));
                foreach (var item in recentInstructions)
                {
                    _mainObjects.Add(new MainObject(item));
                }
                // Only the instructions section has a footer, directly after its last item; the
                // removal code relies on that placement.
                _mainObjects.Add(new MainObject(MainObjectType.SectionFooter,
                    context.GetString(Resource.String.Main_RecentInstructions_Footer)));
            }
        }

        public event EventHandler NoInternetViewClick;
        public event EventHandler<MedicineItem> SavedMedicineItemClick;
        public event EventHandler<MedicineItem> DeleteSavedMedicineItemClick;
        public event EventHandler<Instruction> RecentInstructionClick;
        public event EventHandler<Instruction> DeleteRecentInstructionClick;

        /// <summary>
        /// `viewType` is a `MainObjectType` cast to int by `GetItemViewType`; any value not matched
        /// falls through to the recent-instruction layout.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case (int)MainObjectType.NoInternetView:
                    var noInternetView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_nointernet, parent, false);
                    // Only this row and the two item rows get a click callback; header and footer
                    // holders are built without one.
                    return new DefaultViewHolder(noInternetView, OnItemClick);
                case (int)MainObjectType.SectionHeaderDetail:
                    var headerDetail = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_section_header_detail, parent, false);
                    return new DefaultViewHolder(headerDetail) { Text = headerDetail.FindViewById<TextView>(Resource.Id.text) };
                case (int)MainObjectType.SectionHeaderDetail2:
                    var headerDetail2 = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_section_header_detail2, parent, false);
                    return new DefaultViewHolder(headerDetail2) { Text = headerDetail2.FindViewById<TextView>(Resource.Id.text) };
                case (int)MainObjectType.SectionFooter:
                    var footerView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listitem_section_footer, parent, false);
                    return new DefaultViewHolder(footerView) { Text = footerView.FindViewById<TextView>(Resource.Id.text) };
                case (int)MainObjectType.SavedMedicineItem:
                    var savedMedicineView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.favoriteslistitem_medicine, parent, false);
                    var savedMedicineRemoveButton = savedMedicineView.FindViewById<ImageButton>(Resource.Id.remove_button);
                    return new RemovableViewHolder(savedMedicineView, OnItemClick, savedMedicineRemoveButton, OnRemoveButtonClick)
                    { Text = savedMedicineView.FindViewById<TextView>(Resource.Id.text) };
                case (int)MainObjectType.RecentInstruction:
                default:
                    var recentInstructionView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.favoriteslistitem_instruction, parent, false);
                    var recentInstructionRemoveButton = recentInstructionView.FindViewById<ImageButton>(Resource.Id.remove_button);
                    return new RemovableDetailViewHolder(recentInstructionView, OnItemClick, recentInstructionRemoveButton, OnRemoveButtonClick)
                    {
                        Text = recentInstructionView.FindViewById<TextView>(Resource.Id.text),
                        Detail = recentInstructionView.FindViewById<TextView>(Resource.Id.text2)
                    };
            }
        }

        /// <summary>
        /// The no-internet row reaches the default branch, since its layout needs no data.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var mainObj = _mainObjects[position];
            switch (mainObj.Type)
            {
                case MainObjectType.SectionHeaderDetail:
                case MainObjectType.SectionHeaderDetail2:
                case MainObjectType.SectionFooter:
                    var defaultViewHolder = holder as DefaultViewHolder;
                    defaultViewHolder.Text.Text = mainObj.Text;
                    break;
                case MainObjectType.SavedMedicineItem:
                    var savedMedicineItemHolder = holder as RemovableViewHolder;
                    var savedMedicineItem = mainObj.SavedMedicineItem;
                    savedMedicineItemHolder.Text.Text = savedMedicineItem.MedicineName;
                    break;
                case MainObjectType.RecentInstruction:
                    var recentInstructionHolder = holder as RemovableDetailViewHolder;
                    var recentInstruction = mainObj.RecentInstruction;
                    // Both names are needed for the two-line form; otherwise `MedicineTitle` is
                    // shown alone. Detail visibility is set on both paths because a recycled
                    // holder may still carry the other state.
                    if (!string.IsNullOrWhiteSpace(recentInstruction.Name1) && !string.IsNullOrWhiteSpace(recentInstruction.Name2))
                    {
                        recentInstructionHolder.Text.Text = recentInstruction.Name1;
                        recentInstructionHolder.Detail.Text = recentInstruction.Name2;
                        recentInstructionHolder.Detail.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        recentInstructionHolder.Text.Text = recentInstruction.MedicineTitle;
                        recentInstructionHolder.Detail.Visibility = ViewStates.Gone;
                    }
                    break;
                default:
                    break;
            }
        }

        public override int ItemCount => _mainObjects.Count;

        /// <summary>
        /// `ElementAtOrDefault` returns null for a position outside the list, such as -1 from a
        /// holder no longer attached, so a stale click is dropped. Clicks on headers and footers
        /// reach the default branch.
        /// </summary>
        private void OnItemClick(int position)
        {
            var mainObj = _mainObjects.ElementAtOrDefault(position);
            if (mainObj == null) return;
            switch (mainObj.Type)
            {
                case MainObjectType.NoInternetView:
                    NoInternetViewClick?.Invoke(this, EventArgs.Empty);
                    break;
                case MainObjectType.SavedMedicineItem:
                    SavedMedicineItemClick?.Invoke(this, mainObj.SavedMedicineItem);
                    break;
                case MainObjectType.RecentInstruction:
                    RecentInstructionClick?.Invoke(this, mainObj.RecentInstruction);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The delete event is raised before the row is removed, so subscribers run while the list
        /// still holds the item.
        /// </summary>
        private void OnRemoveButtonClick(int position)
        {
            var mainObj = _mainObjects.ElementAtOrDefault(position);
            if (mainObj == null) return;
            switch (mainObj.Type)
            {
                case MainObjectType.SavedMedicineItem:
                    DeleteSavedMedicineItemClick?.Invoke(this, mainObj.SavedMedicineItem);
                    _savedMedicineItemsCount--;
                    // When the last saved item goes it sits right after its header. Example:
                    // [header, item, header2, instr, footer] with the item at 1 gives
                    // RemoveRange(0, 2), leaving [header2, instr, footer], so position - 1 now
                    // points at the instructions header.
                    if (_savedMedicineItemsCount == 0)
                    {
                        _mainObjects.RemoveRange(position - 1, 2);
                        NotifyItemRangeRemoved(position - 1, 2);
                        // The recent-instructions header below becomes the first one, with the
                        // first header's style.
                        if (_recentInstructionsCount > 0)
                        {
                            _mainObjects[position - 1] = new MainObject(MainObjectType.SectionHeaderDetail, _mainObjects[position - 1].Text);
                            NotifyItemChanged(position - 1);
                        }
                    }
                    else
                    {
                        _mainObjects.RemoveAt(position);
                        NotifyItemRemoved(position);
                    }

                    break;
                case MainObjectType.RecentInstruction:
                    DeleteRecentInstructionClick?.Invoke(this, mainObj.RecentInstruction);
                    _recentInstructionsCount--;
                    // A last instruction sits between its header and footer, so three rows go.
                    // Example: [header, instr, footer] with the instruction at 1 gives
                    // RemoveRange(0, 3), leaving the section empty.
                    if (_recentInstructionsCount == 0)
                    {
                        _mainObjects.RemoveRange(position - 1, 3);
                        NotifyItemRangeRemoved(position - 1, 3);
                    }
                    else
                    {
                        _mainObjects.RemoveAt(position);
                        NotifyItemRemoved(position);
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Must stay in step with the cases in `OnCreateViewHolder` and `OnBindViewHolder`.
        /// </summary>
        public override int GetItemViewType(int position) => (int)_mainObjects[position].Type;

        /// <summary>
        /// Returns false when the row is already shown, so callers can tell whether anything was
        /// inserted. Inserting at 0 shifts every row by one. The removal code only uses offsets
        /// from the clicked position, so it still holds.
        /// </summary>
        public bool ShowNoInternetView()
        {
            if (ShowsNoInternetView) return false;
            _mainObjects.Insert(0, _noInternetObject);
            ShowsNoInternetView = true;
            NotifyItemInserted(0);
            return true;
        }

        /// <summary>
        /// Does nothing when the row is not shown; otherwise it assumes the no-internet row is
        /// still at index 0.
        /// </summary>
        public void HideNoInternetView()
        {
            if (!ShowsNoInternetView) return;
            _mainObjects.RemoveAt(0);
            ShowsNoInternetView = false;
            NotifyItemRemoved(0);
        }
    }
}
