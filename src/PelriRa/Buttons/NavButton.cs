/*
 * A BaseButton tagged with a navigation direction; selecting it logs Type and then raises the base
 * OnSelect event.
 */
using System;
using Leap;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Material = UnityEngine.Material;

namespace PelriRa.Buttons
{
    public class NavButton : BaseButton
    {
        public enum NavType
        {
            Forward
            , Backward
            , Left
            , Right
        }
        
        public NavType Type;

        public override void HandleSelect()
        {
            Debug.Log("NavButton Selection: " + Type);
            base.HandleSelect();
        }
    }
}
