using UnityEngine;

public class PromenadeDeckExit : MonoBehaviour
{
	// Use this for initialization
	void Start () 
	{
		string sAdjustedName = this.gameObject.name;
		if(HotelServices.myDeck != null)
		{
			sAdjustedName = sAdjustedName.Replace("PromenadeCorridor", HotelServices.myDeck.deckDetail.DeckType);
			this.gameObject.name = sAdjustedName;
		}
	}

	// Update is called once per frame
	void Update () 
    {
	}
}
