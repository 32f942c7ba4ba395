using UnityEngine;

public class PropsPositioner : MonoBehaviour
{
	// Use this for initialization
	void Start () 
	{
		string sPropName  = name + "_props";
		SurrealNPCRoleSelector sRoleSelector = GetComponent<SurrealNPCRoleSelector>();
		if(sRoleSelector == null)
		{
			Transform trPropContainer = transform.parent.FindChild(sPropName);
			if(trPropContainer != null)
				trPropContainer.gameObject.SetActive(false);
		}
	}

	// Update is called once per frame
	void Update () 
    {
	}
}
