/*
 * After Return is pressed once, recolours every 5 seconds each material whose lowercased name
 * contains the target shirt name, using a random choice from five preset colours. Update raises
 * the flag, and the coroutine polls it each frame until then.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class DemoShirtChanger : MonoBehaviour {
	SkinnedMeshRenderer smr = null;
	List<Color> shirtColors = new List<Color>();
    bool bStartChangingShirt = false;

	// Use this for initialization
	void Start () {
		shirtColors.Add(new Color(242.0f/255.0f,65.0f/255.0f,140.0f/255.0f)); //f2418c
		shirtColors.Add(new Color(65.0f/255.0f,177.0f/255.0f,242.0f/255.0f)); //41b1f2
		shirtColors.Add(new Color(242.0f/255.0f,127.0f/255.0f,65.0f/255.0f)); //f27f41
		shirtColors.Add(new Color(186.0f/255.0f,65.0f/255.0f,242.0f/255.0f)); //ba41f2
		shirtColors.Add(new Color(242.0f/255.0f,240.0f/255.0f,65.0f/255.0f)); //f2f041
		smr = this.GetComponent<SkinnedMeshRenderer>();


		StartCoroutine(ChangeShirts());
	}
	
	IEnumerator ChangeShirts()
	{
		while (true)
		{
			while (!bStartChangingShirt)
			{
				yield return new WaitForEndOfFrame();
			}

			if (smr != null)
			{
				foreach (Material m in smr.materials)
				{
					if (m.name.ToLower().Contains("clothing_female_top11_shirt1_base_ao 4"))
					{
						// Random.Range with integer bounds excludes the upper bound, so the index
						// runs from 0 to 4.
						m.color = shirtColors[Random.Range(0,shirtColors.Count)];
					}
				}
			}

			yield return new WaitForSeconds(5f);
		}
	}


	void Update()
	{
		if (!bStartChangingShirt && Input.GetKeyDown(KeyCode.Return))
		{
			bStartChangingShirt = true;
		}
	}
}
