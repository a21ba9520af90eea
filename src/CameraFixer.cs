/*
 * Keeps the display landscape at a fixed resolution and rebuilds the tk2d camera matrix at start
 * when the screen reports portrait, on regaining focus and on unpause.
 */
using System.Collections;
using UnityEngine;

public class CameraFixer : MonoBehaviour {

    public tk2dCamera cam;
    private int width, height;

	void Awake () {
        // A portrait reading is swapped, so width always holds the larger side.
        if (Screen.width < Screen.height)
        {
            width = Screen.height;
            height = Screen.width;
            StartCoroutine(ResetCameraMatrix());
        }
        else
        {
            width = Screen.width;
            height = Screen.height;
        }
	}

    void OnApplicationFocus (bool focus)
    {
        if (focus)
        {
            StartCoroutine(ResetCameraMatrix());
            Log.State("Gained focus");
        }
    }

    void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            StartCoroutine(ResetCameraMatrix());
            Log.State("Game unpaused");
        }
    }

    bool UPDATING_CAMERA;
    IEnumerator ResetCameraMatrix()
    {
        if (UPDATING_CAMERA) yield break;
        UPDATING_CAMERA = true;

        Log.Var(Screen.width + " " + Screen.height);

        Log.State("Camera update");
        Screen.SetResolution(width, height, true);
        // Waits one frame after SetResolution before rebuilding the matrix, and UPDATING_CAMERA
        // drops overlapping requests meanwhile.
        yield return null;
        cam.UpdateCameraMatrix();
        Log.State("Camera updated");

        UPDATING_CAMERA = false;
    }
}
