/*
 * Pairs any object with a selection flag, and uses the object's ToString as its list label.
 */
using System;

public class ObjectWithFlag {
    public object theObject;
    public bool isSelected;

    public ObjectWithFlag(Object o, bool b) {
        this.theObject = o;
        this.isSelected = b;
    }

    internal void FlipTheFlag() {
        this.isSelected = !this.isSelected;
    }

    internal string GetListLabel() {
        return this.theObject.ToString();
    }
}
