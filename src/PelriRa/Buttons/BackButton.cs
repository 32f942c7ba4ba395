/*
 * A BaseButton with no added behaviour; only its type sets it apart.
 */
using Leap;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Material = UnityEngine.Material;

namespace PelriRa.Buttons
{
    public class BackButton : BaseButton
    {
        
    }
}
