/*
 * Pairs a rectangle with the list item index it shows.
 */
using UnityEngine;

public class RectWithIndex {
    public Rect rect;
    public int index;

    public RectWithIndex(Rect rect, int index) {
        this.rect = rect;
        this.index = index;
    }
}
