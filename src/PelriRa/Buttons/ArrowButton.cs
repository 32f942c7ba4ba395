/*
 * A BaseButton that also records whether it is the left arrow.
 */
using Leap;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Material = UnityEngine.Material;

namespace PelriRa.Buttons
{
    public class ArrowButton : BaseButton
    {
        public bool IsLeftArrow;
    }
}
