/*
 * Polled every frame by the pointer input controller. The scroll wheel changes cue force in cue
 * and birdsEye camera modes and zooms in free mode; other modes ignore it.
 */
using UnityEngine;

public class MouseWheelInputController
{
    private CueController cueController;
    private CameraController cameraController;

    public MouseWheelInputController(CameraController cameraController)
    {
        this.cameraController = cameraController;
    }

    public void SetCueController(CueController cueController)
    {
        this.cueController = cueController;
    }

    public void OnUpdate()
    {
        float d = Input.GetAxis("Mouse ScrollWheel");
        if (this.cameraController.IsInMode(CameraController.CameraMode.cue) ||
                this.cameraController.IsInMode(CameraController.CameraMode.birdsEye))
        {
            // Scrolling up lowers the force at half rate. SetCueController must have run first.
            this.cueController.ChangeCueForce(-0.5f * d);
        }
        else if (this.cameraController.IsInMode(CameraController.CameraMode.free))
        {
            this.cameraController.GetFreeCameraController().Zoom(-1f * d);
        }
    }
}
