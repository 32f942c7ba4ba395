/*
 * Holds a list of objects, each paired with a selected flag, and the nested Renderer that lays
 * out, draws and handles touches for that list inside a modal dialog. Items start selected; in
 * single-selection mode only the first stays selected and no all-items checkbox is shown, so a
 * title is drawn in its place. The Renderer expects Update with the content rect each frame before
 * Draw, because Draw and the pointer handlers use the rects, visible rows and scroll limits that
 * Update stores. Taps change selection through PickOnlyItem, FlipTheFlag or
 * ToggleAllItemsSelectionState, and GetSelectedIndexes reports the result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ListDialogContent : DialogContent {

    /// <summary>
    /// The integer values 0, 1 and 2 index both allItemsSelectedLabel and the checkbox slice array,
    /// so this order must match theirs.
    /// </summary>
    public enum AllItemsSelectedState {
        allSelected,
        noneSelected,
        someButNotAllSelected
    }

    public class Renderer : ContentRenderer {
        const float SCROLL_BAR_WIDTH_AS_FRACTION_OF_TOTAL_WIDTH = 0.1f;
        /// <summary>
        /// Mixed selection shows no label text.
        /// </summary>
        static string[] allItemsSelectedLabel = {
            "All selected", "None selected", string.Empty
        };
        string contenttext;
        ListDialogContent content;
        private Rect boundsRect;
        /// <summary>
        /// scrollPos is 0 at the top and grows negative as the list scrolls down, never going below
        /// minScrollPosition.
        /// </summary>
        private float scrollPos;
        private List<RectWithIndex> itemsToDraw;
        private NinePatch listItemBackgroundNinepatch;
        private NinePatch scrollbarBackgroundNinePatch;
        private NinePatch scrollbarHandleNinePatch;
        private Slice listItemSelectedSlice;
        private Slice listItemUnselectedSlice;
        /// <summary>
        /// Set while the scrollbar handle is being dragged, null otherwise.
        /// </summary>
        private Vector2? dragStartPosition;
        private float scrollYWhenDragStarted;
        /// <summary>
        /// scrollRangeOfList and scrollBarHeight together convert handle drag pixels into list
        /// scroll distance in OnMoved.
        /// </summary>
        private float scrollRangeOfList;
        private float scrollBarHeight;
        private float minScrollPosition;
        /// <summary>
        /// The row hit at touch down, stored in screen space so OnUp can test the release against
        /// the same rect.
        /// </summary>
        RectWithIndex itemWhereTouchStarted;
        GUIStyle listItemTextStyle;
        private Rect allItemsCheckboxRect;
        private GUIStyle selectAllItemsTextStyle;
        private GUIStyle titleTextStyle;
        private Slice[] allItemsSelectedCheckboxSlices;
        private bool touchDownHappenedInAllItemsPanel;
        private NinePatch listBackgroundNinepatch;
        private Rect paddingRect;
        private Rect listBoundsRect;

        public Renderer(ListDialogContent content) {
            this.content = content;

            this.boundsRect = new Rect(0f, 0f, 0f, 0f);
            float padding = 5f;
            this.paddingRect = new Rect(padding, padding, padding, padding);

            this.scrollPos = 0f;

            this.itemsToDraw = new List<RectWithIndex>();

            var graphics = ModalDialogController.GetInstance().graphicsForListDialog;
            this.listItemBackgroundNinepatch = graphics.listItemNinePatch;
            this.scrollbarBackgroundNinePatch = graphics.scrollbarBackgroundNinePatch;
            this.scrollbarHandleNinePatch = graphics.scrollbarHandleNinePatch;
            this.listItemSelectedSlice = graphics.listItemSelectedSlice;
            this.listItemUnselectedSlice = graphics.listItemUnselectedSlice;
            this.allItemsSelectedCheckboxSlices = graphics.allItemsSelectedCheckboxSlices;
            this.listBackgroundNinepatch = graphics.listBackgroundNinepatch;

            GUIStyle listSelectionStyle = new GUIStyle();
            listSelectionStyle.alignment = TextAnchor.MiddleLeft;
            listSelectionStyle.wordWrap = true;
            listSelectionStyle.normal.textColor = DesignConstants.LIST_DIALOG_ITEM_TEXT_COLOR;
            this.listItemTextStyle = listSelectionStyle;

            GUIStyle allItemsTextStyle = new GUIStyle(listSelectionStyle);
            allItemsTextStyle.alignment = TextAnchor.MiddleLeft;
            allItemsTextStyle.normal.textColor = DesignConstants.LIST_DIALOG_ALL_ITEMS_TEXT_COLOR;
            this.selectAllItemsTextStyle = allItemsTextStyle;

            GUIStyle titleStyle = new GUIStyle(listSelectionStyle);
            titleStyle.alignment = TextAnchor.MiddleCenter;
            titleStyle.normal.textColor = DesignConstants.TITLE_TEXT_COLOR;
            this.titleTextStyle = titleStyle;
        }

        public Vector2 GetDialogSize() {
            return new Vector2(0.6f, 0.8f);
        }

        /// <summary>
        /// Lays out a 17% top strip for the checkbox or title and puts the list below it. It then
        /// recomputes the scroll limit, applies wheel input and picks which rows fall inside the
        /// visible list area.
        /// </summary>
        public void Update(Rect contentRect) {
            contentRect = contentRect.Shrink(paddingRect);

            allItemsCheckboxRect = new Rect(contentRect);
            allItemsCheckboxRect.height = contentRect.height * 0.17f;

            boundsRect = new Rect(contentRect);
            boundsRect.height = contentRect.height - allItemsCheckboxRect.height;
            boundsRect.y = contentRect.y + allItemsCheckboxRect.height;
            listBackgroundNinepatch.Update(boundsRect);
            listBoundsRect = new Rect(boundsRect).Shrink(new Rect(5f, 5f, 5f, 5f));


            int listItemCount = content.listItems.Length;
            // Rows are 90% of the list width and a fifth of its height, so five rows fit at once.
            Rect rectPerListItem = new Rect(0f, 0f, listBoundsRect.width * 0.9f, listBoundsRect.height / 5f);

            float totalHeight = listItemCount * rectPerListItem.height;

            // This is read before minScrollPosition is recomputed, so the drag range uses the
            // value from the previous Update and is 0 on the first call.
            scrollRangeOfList = Math.Abs(minScrollPosition);
            // Negative when the content is taller than the area, otherwise 0. Example: a list
            // height of 500 with rows of 100 and 8 items gives 800 in total and a limit of -300.
            this.minScrollPosition = Mathf.Clamp(listBoundsRect.height - totalHeight, float.MinValue, 0f);

            // Runs before the wheel input below, so the handle reflects the previous scrollPos.
            UpdateScrollbar(listBoundsRect, minScrollPosition);

            // Wheel input moves the list by 150 times the axis value; a positive axis moves toward
            // the top at 0.
            this.scrollPos += Input.GetAxis("Mouse ScrollWheel") * 150f;
            this.scrollPos = Mathf.Clamp(scrollPos, minScrollPosition, 0f);

            this.itemsToDraw.Clear();
            // Example: with scrollPos -250, row height 100 and list height 500, the first index is
            // 2 and the last bound is (int)((250 + 500) / 100) + 1 = 8, so items 2 to 7 are kept.
            // Item 2 sits at y -50 and is cut off by the group clip.
            int firstIndexToDraw = (int)(Math.Abs(scrollPos) / rectPerListItem.height);

            float zeroBasedIndexOflastInsideY = -1f * scrollPos + listBoundsRect.height;
            int lastZerobasedIndexToDraw = (int)(zeroBasedIndexOflastInsideY / rectPerListItem.height) + 1;
            // Capped at the item count, so short lists and the bottom end never index past the
            // array.
            if (lastZerobasedIndexToDraw > listItemCount) {
                lastZerobasedIndexToDraw = listItemCount;
            }

            for (int i = firstIndexToDraw; i < lastZerobasedIndexToDraw; i++) {
                Rect rect = new Rect(rectPerListItem);
                // y is relative to listBoundsRect, because DrawListItems draws inside a group at
                // that rect.
                rect.y = i * rectPerListItem.height + scrollPos;
                itemsToDraw.Add(new RectWithIndex(rect, i));
            }
        }

        /// <summary>
        /// The track is the right 10% of the list area and the handle is 20% of its height. The
        /// ratio 1 - scrollPos / minScrollPosition is 1 at the top and 0 at the bottom, which moves
        /// the handle from the track's top down to its bottom. When the list fits,
        /// minScrollPosition is 0 and the ratio is not a number, but Draw then skips the scrollbar.
        /// </summary>
        private void UpdateScrollbar(Rect contentRect, float minScrollPosition) {
            Rect scrollBarRect = new Rect(contentRect);
            scrollBarRect.width *= SCROLL_BAR_WIDTH_AS_FRACTION_OF_TOTAL_WIDTH;
            scrollBarRect.x = contentRect.x + contentRect.width - scrollBarRect.width;
            scrollbarBackgroundNinePatch.Update(scrollBarRect);

            Rect scrollHandleRect = new Rect(scrollBarRect);
            scrollHandleRect.height *= 0.2f;

            float scrollBarNoLongerThanThis = scrollBarRect.y + scrollBarRect.height;
            float absoluteMaxHeightForHandle = scrollBarRect.height - scrollHandleRect.height;

            float yPositionAsRatio = 1f - (scrollPos / minScrollPosition);

            scrollHandleRect.y = scrollBarNoLongerThanThis - scrollHandleRect.height - absoluteMaxHeightForHandle * yPositionAsRatio;
            this.scrollbarHandleNinePatch.Update(scrollHandleRect);
            // Stored as the handle's travel (track height minus handle height), not the track
            // height. Example: a 400 track with an 80 handle gives 320.
            this.scrollBarHeight = absoluteMaxHeightForHandle;
        }

        public void Draw() {
            if (content.shouldDrawAllItemsCheckbox) {
                DrawAllItemsCheckbox();
            } else {
                Rect rect = new Rect(allItemsCheckboxRect);
                GUI.Label(rect, content.titleText, this.titleTextStyle);
            }

            listBackgroundNinepatch.Draw();
            DrawListItems();
            // The scrollbar appears only when the content overflows the list area.
            if (this.minScrollPosition < 0f) {
                this.scrollbarBackgroundNinePatch.Draw();
                this.scrollbarHandleNinePatch.Draw();
            }
        }

        private void DrawAllItemsCheckbox() {
            Rect rect = new Rect(allItemsCheckboxRect);
            AllItemsSelectedState allItemsSelectionState = content.GetAllItemsSelectionState();
            // The enum value picks both the checkbox image and its label; the checkbox is centred
            // vertically, and the same padding is used on its left.
            Slice checkbox = allItemsSelectedCheckboxSlices[(int)allItemsSelectionState];
            float outerPadding = (rect.height - checkbox.height) / 2f;
            checkbox.DrawAt(new Vector2(rect.x + outerPadding, rect.y + outerPadding));
            Rect labelRect = new Rect(rect);
            labelRect.x = rect.x + (2f * outerPadding) + checkbox.width;
            labelRect.width = rect.width - labelRect.x;

            GUI.Label(labelRect, allItemsSelectedLabel[(int)allItemsSelectionState], this.selectAllItemsTextStyle);
        }

        private void DrawListItems() {
            // The group clip hides the parts of the first and last rows that extend past the list
            // area.
            GUI.BeginGroup(listBoundsRect);
            foreach (RectWithIndex rectAndIndex in this.itemsToDraw) {
                // One nine-patch is reused for all rows, so it is resized to each row just before
                // that row is drawn.
                listItemBackgroundNinepatch.Update(rectAndIndex.rect);
                listItemBackgroundNinepatch.Draw();
                ObjectWithFlag listItem = content.listItems[rectAndIndex.index];
                Slice slice = listItem.isSelected ? listItemSelectedSlice : listItemUnselectedSlice;
                // The marker is centred vertically with equal left padding, and the label starts
                // after the marker plus both paddings.
                float outerPadding = (rectAndIndex.rect.height - slice.height) / 2f;
                slice.DrawAt(new Vector2(rectAndIndex.rect.x + outerPadding, rectAndIndex.rect.y + outerPadding));

                Rect labelRect = new Rect(rectAndIndex.rect);
                float textX = slice.width + (2f * outerPadding);
                labelRect.width = rectAndIndex.rect.width - textX;
                labelRect.x = rectAndIndex.rect.x + textX;

                GUI.Label(labelRect, listItem.GetListLabel(), this.listItemTextStyle);
            }
            GUI.EndGroup();
        }

        /// <summary>
        /// Hit tests run in priority order: the scrollbar handle (which starts a drag), then the
        /// all-items strip, then the visible rows. Returns true for a handle or row hit; a touch in
        /// the all-items strip is recorded but returns false.
        /// </summary>
        public bool OnDown(Vector2 position) {
            itemWhereTouchStarted = null;
            touchDownHappenedInAllItemsPanel = false;

            Rect scrollBarHandle = scrollbarHandleNinePatch.GetBounds();
            if (scrollBarHandle.Contains(position)) {
                dragStartPosition = position;
                this.scrollYWhenDragStarted = this.scrollPos;
                return true;
            }
            if (content.shouldDrawAllItemsCheckbox && allItemsCheckboxRect.Contains(position)) {
                touchDownHappenedInAllItemsPanel = true;
            } else {
                foreach (RectWithIndex rect in this.itemsToDraw) {
                    Rect listItemBounds = new Rect(rect.rect);
                    // Item rects are group-relative, so they are offset here into screen space.
                    listItemBounds.x += listBoundsRect.x;
                    listItemBounds.y += listBoundsRect.y;
                    if (listItemBounds.Contains(position)) {
                        itemWhereTouchStarted = new RectWithIndex(listItemBounds, rect.index);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A row changes selection only when released inside the row it was pressed in: in
        /// single-selection mode it becomes the only selected row, otherwise its flag flips. The
        /// checkbox toggles only when both press and release fall inside its strip. When neither
        /// was pressed, the result is whether the release is over the scrollbar handle; the other
        /// branches return false.
        /// </summary>
        public bool OnUp(Vector2 position) {
            dragStartPosition = null;
            if (itemWhereTouchStarted != null) {
                if (itemWhereTouchStarted.rect.Contains(position)) {
                    int index = itemWhereTouchStarted.index;

                    if (content.allowOnlyOneSelection) {
                        content.PickOnlyItem(index);
                    } else {
                        content.listItems[index].FlipTheFlag();
                    }
                }
            } else if (touchDownHappenedInAllItemsPanel) {
                if (content.shouldDrawAllItemsCheckbox && allItemsCheckboxRect.Contains(position)) {
                    OnAllItemsCheckboxClicked();
                }
            } else {
                bool tookU = scrollbarHandleNinePatch.GetBounds().Contains(position);
                return tookU;
            }
            return false;
        }

        private void OnAllItemsCheckboxClicked() {
            content.ToggleAllItemsSelectionState();
        }

        public void OnMoved(Vector2 position) {
            if (dragStartPosition.HasValue) {
                Vector2 delta = position - dragStartPosition.Value;

                // Example: a range of 300 over 320 pixels of travel is 0.9375 per pixel. Dragging
                // the handle down 32 pixels therefore lowers scrollPos by 30 from its value at
                // drag start, clamped to the scroll limits.
                float listScrollDistancePerHandlePixel = this.scrollRangeOfList / this.scrollBarHeight;

                float scrollValueTarget = this.scrollYWhenDragStarted - (delta.y * listScrollDistancePerHandlePixel);

                scrollPos = Mathf.Clamp(scrollValueTarget, minScrollPosition, 0f);
            }
        }
    }


    ObjectWithFlag[] listItems;
    bool allowOnlyOneSelection;
    public bool shouldDrawAllItemsCheckbox;
    public string titleText;

    /// <summary>
    /// Wraps each object with its flag set to true, so a multi-selection list opens fully selected,
    /// and single selection then keeps only item 0. A null listItems array throws when its Length
    /// is read.
    /// </summary>
    public ListDialogContent(string titleString, object[] listItems, bool allowOnlyOneSelection = false) {
        this.titleText = titleString;

        this.listItems = new ObjectWithFlag[listItems.Length];
        this.allowOnlyOneSelection = allowOnlyOneSelection;
        this.shouldDrawAllItemsCheckbox = !allowOnlyOneSelection;
        for (int i = 0; i < listItems.Length; i++) {
            this.listItems[i] = new ObjectWithFlag(listItems[i], true);
        }

        if (allowOnlyOneSelection) {
            PickOnlyItem(0);
        }
    }

    /// <summary>
    /// Indices come back in ascending order, and the list is empty when nothing is selected.
    /// </summary>
    public List<int> GetSelectedIndexes() {
        List<int> theList = new List<int>();

        for (int i = 0; i < this.listItems.Length; i++) {
            if (listItems[i].isSelected) {
                theList.Add(i);
            }
        }

        return theList;
    }

    public ContentRenderer GetRenderer() {
        return new ListDialogContent.Renderer(this);
    }

    /// <summary>
    /// Stops at the first pair of differing flags. An empty list finds neither and returns
    /// noneSelected.
    /// </summary>
    public AllItemsSelectedState GetAllItemsSelectionState() {
        bool foundSelected = false;
        bool foundUnSelected = false;

        for (int i = 0; i < this.listItems.Length; i++) {
            if (listItems[i].isSelected) {
                foundSelected = true;
            } else {
                foundUnSelected = true;
            }
            if (foundSelected && foundUnSelected) {
                return AllItemsSelectedState.someButNotAllSelected;
            }
        }
        if (foundSelected) {
            return AllItemsSelectedState.allSelected;
        }
        return AllItemsSelectedState.noneSelected;
    }

    /// <summary>
    /// A mixed or full selection clears everything, and only an all-clear list gets selected in
    /// full. Example: 2 of 5 selected becomes 0 of 5, and a second toggle gives 5 of 5.
    /// </summary>
    internal void ToggleAllItemsSelectionState() {
        switch (GetAllItemsSelectionState()) {
            case AllItemsSelectedState.allSelected:
            case AllItemsSelectedState.someButNotAllSelected:
                ChangeSelectionStateForAllTo(false);
                break;
            case AllItemsSelectedState.noneSelected:
                ChangeSelectionStateForAllTo(true);
                break;
        }
    }

    /// <summary>
    /// Does nothing on an empty list; otherwise the index must be in range or the array access
    /// throws.
    /// </summary>
    public void PickOnlyItem(int index) {
        if (this.listItems.Length > 0) {
            this.ChangeSelectionStateForAllTo(false);
            this.listItems[index].isSelected = true;
        }
    }

    private void ChangeSelectionStateForAllTo(bool value) {
        for (int i = 0; i < listItems.Length; i++) {
            listItems[i].isSelected = value;
        }
    }
}
