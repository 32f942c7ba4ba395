/*
 * Cuts every image the list dialog renderer uses out of one atlas through the given SliceBuilder.
 * These are nine-patches for list items, the scrollbar track, the scrollbar handle and the list
 * background, plus selected and unselected item markers and three all-items checkbox images.
 * Everything is built once in the constructor and read through public fields by
 * ListDialogContent.Renderer.
 */
using UnityEngine;

public class GraphicsForListDialog {
    public NinePatch listItemNinePatch;
    public NinePatch scrollbarBackgroundNinePatch;
    public NinePatch scrollbarHandleNinePatch;
    public Slice listItemSelectedSlice;
    public Slice listItemUnselectedSlice;

    public NinePatch listBackgroundNinepatch;

    public Slice[] allItemsSelectedCheckboxSlices;

    public GraphicsForListDialog(SliceBuilder sliceBuilder) {
        // Each nine-patch takes nine slices row by row, left to right, with corners first and last
        // in each row and thin middle strips between them. For this one, the columns start at x
        // 138, 141 and 147 and the rows at y 26, 29 and 30, so it spans x 138 to 150 and y 26 to
        // 33.
        this.listItemNinePatch = new NinePatch(new Slice[]{
            sliceBuilder.MakeSlice(138, 26, 3, 3), sliceBuilder.MakeSlice(141, 26, 6, 3), sliceBuilder.MakeSlice(147, 26, 3, 3),
            sliceBuilder.MakeSlice(138, 29, 3, 1), sliceBuilder.MakeSlice(141, 29, 6, 1), sliceBuilder.MakeSlice(147, 29, 3, 1),
            sliceBuilder.MakeSlice(138, 30, 3, 3), sliceBuilder.MakeSlice(141, 30, 6, 3), sliceBuilder.MakeSlice(147, 30, 3, 3)
        });

        this.scrollbarBackgroundNinePatch = new NinePatch(new Slice[]{
            sliceBuilder.MakeSlice(152, 26, 3, 3), sliceBuilder.MakeSlice(155, 26, 5, 3), sliceBuilder.MakeSlice(160, 26, 3, 3),
            sliceBuilder.MakeSlice(152, 29, 3, 1), sliceBuilder.MakeSlice(155, 29, 5, 1), sliceBuilder.MakeSlice(160, 29, 3, 1),
            sliceBuilder.MakeSlice(152, 30, 3, 3), sliceBuilder.MakeSlice(155, 30, 5, 3), sliceBuilder.MakeSlice(160, 30, 3, 3)
        });

        this.scrollbarHandleNinePatch = new NinePatch(new Slice[]{
            sliceBuilder.MakeSlice(165, 26, 3, 3), sliceBuilder.MakeSlice(168, 26, 2, 3), sliceBuilder.MakeSlice(170, 26, 3, 3),
            sliceBuilder.MakeSlice(165, 29, 3, 1), sliceBuilder.MakeSlice(168, 29, 2, 1), sliceBuilder.MakeSlice(170, 29, 3, 1),
            sliceBuilder.MakeSlice(165, 30, 3, 3), sliceBuilder.MakeSlice(168, 30, 2, 3), sliceBuilder.MakeSlice(170, 30, 3, 3)
        });
        // The background patch uses 6-pixel corners and a 4-pixel centre, larger than the 3-pixel
        // corners of the patches above.
        this.listBackgroundNinepatch = new NinePatch(new Slice[]{
        sliceBuilder.MakeSlice(192, 2, 6, 6), sliceBuilder.MakeSlice(198, 2, 4, 6), sliceBuilder.MakeSlice(202, 2, 6, 6),
        sliceBuilder.MakeSlice(192, 8, 6, 4), sliceBuilder.MakeSlice(198, 8, 4, 4), sliceBuilder.MakeSlice(202, 8, 6, 4),
        sliceBuilder.MakeSlice(192, 12, 6, 6), sliceBuilder.MakeSlice(198, 12, 4, 6), sliceBuilder.MakeSlice(202, 12, 6, 6)
        });

        listItemSelectedSlice = sliceBuilder.MakeSlice(138, 2, 25, 22);
        listItemUnselectedSlice = sliceBuilder.MakeSlice(165, 2, 25, 22);

        // Order matters: the renderer indexes this array by the integer value of
        // AllItemsSelectedState, so entries 0, 1 and 2 are all, none and some selected.
        allItemsSelectedCheckboxSlices = new Slice[] {
            sliceBuilder.MakeSlice( 1, 34, 30, 30 ),
            sliceBuilder.MakeSlice( 33, 34, 30, 30 ),
            sliceBuilder.MakeSlice( 65, 34, 30, 30 )
        };
    }
}
