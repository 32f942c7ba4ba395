/*
 * A BaseButton that carries a Menu.MenuPage value in GoToPage.
 */
using Leap;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Material = UnityEngine.Material;

namespace PelriRa.Buttons
{
    public class MenuButton : BaseButton
    {
        public Menu.MenuPage GoToPage;
    }
}
