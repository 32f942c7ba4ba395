/*
 * Periodically re-dresses an avatar. Every ChangeHowOften seconds, each child body part whose name
 * contains bottoms, top or shoes gets one numbered child option enabled and the rest disabled.
 * Tops and bottoms also get a material from demomaterials whose name contains the option name plus
 * _1 or _2. The suffix depends on whether the current tick count is even.
 */
using System.Collections;
using System;

using UnityEngine;

public class NewAviClothesRandomizer : MonoBehaviour
{
	public float ChangeHowOften;

	public Material[] demomaterials;


	void Start()
	{
		// Seeding from the object name's hash plus the clock means avatars with different names,
		// started in the same instant, do not share a seed.
		UnityEngine.Random.seed = (int)(Animator.StringToHash(name) + System.DateTime.Now.Ticks);
		StartCoroutine(ClothesRandomizer());
	}

	IEnumerator ClothesRandomizer()
	{
		while(true)
		{
			yield return new WaitForSeconds(ChangeHowOften);
			ChangeClothes();
		}
	}

	void ChangeClothes()
	{
		int iRandomPick;
		foreach(Transform trBodyPart in transform)
		{
			// Int Range excludes its upper bound. A part with 4 children yields a pick of 1 to 3,
			// and a part with one child always yields 1.
			iRandomPick = UnityEngine.Random.Range(0, trBodyPart.GetChildCount() - 1) + 1;
			
			if(trBodyPart.name.Contains("bottoms"))
			{
				foreach(Transform trClothingOption in trBodyPart)
				{
					if(trClothingOption.name == "bottom" + iRandomPick)
					{
						trClothingOption.gameObject.SetActive(true);
						string suffix = "_1";
						System.DateTime currentDate = System.DateTime.Now;
						if(currentDate.Ticks % 2 == 0)
						{
							suffix = "_2";
						}
						
						
						foreach(Material material in demomaterials)
						{
							if(material.name.Contains(trClothingOption.name + suffix))
							{
								
								trClothingOption.gameObject.GetComponent<Renderer>().material = material;
							}
						}
					}
					else
					{
						trClothingOption.gameObject.SetActive(false);
					}
				}
			}
			
			if(trBodyPart.name.Contains("top"))
			{
				foreach(Transform trClothingOption in trBodyPart)
				{
					if(trClothingOption.name == "top" + iRandomPick)
					{
						trClothingOption.gameObject.SetActive(true);
						string suffix = "_1";
						System.DateTime currentDate = System.DateTime.Now;
						if(currentDate.Ticks % 2 == 0)
						{
							suffix = "_2";
						}
						
						foreach(Material material in demomaterials)
						{
							if(material.name.Contains(trClothingOption.name + suffix))
							{
								
								trClothingOption.gameObject.GetComponent<Renderer>().material = material;
							}
						}
					}
					else
					{
						trClothingOption.gameObject.SetActive(false);
					}
				}
			}
			
			if(trBodyPart.name.Contains("shoes"))
			{
				
				foreach(Transform trClothingOption in trBodyPart)
				{
					if(trClothingOption.name == "shoes" + iRandomPick)
					{
						trClothingOption.gameObject.SetActive(true);
					}
					else
					{
						trClothingOption.gameObject.SetActive(false);
					}
				}
			}
		}
	}

	// Update is called once per frame
	void Update ()
    {
	}
}
