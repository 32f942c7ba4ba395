using System;
using UnityEngine;

/// <summary>
/// Input of the billiard hall while the player walks around (first-person camera): a click or tap
/// casts a ray from the camera, and the collider hit first is handed to the callback, which
/// decides whether it belongs to a table.
/// </summary>
public class GameSceneInputController
{
    private Camera firstPersonCamera;
    private Action<GameObject> onColliderClicked;

    public GameSceneInputController(Camera firstPersonCamera, Action<GameObject> onColliderClicked)
    {
        this.firstPersonCamera = firstPersonCamera;
        this.onColliderClicked = onColliderClicked;
    }

    public void OnUpdate()
    {
        if (!Input.GetMouseButtonDown(0))
        {
            return;
        }

        Ray ray = firstPersonCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit))
        {
            onColliderClicked(hit.collider.gameObject);
        }
    }
}
