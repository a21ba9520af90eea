/*
 * Shows menu-scene load progress on two bars that start at 10 by 30 and widen each frame with the
 * async operation.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class FirstSceneLoading : MonoBehaviour
{
    public tk2dSlicedSprite progressBar;
    public tk2dSlicedSprite progressBar2;

    AsyncOperation async;
    float maxWidth = 750;

    void Start()
    {
        progressBar.dimensions = new Vector2(10f, 30f);
        progressBar2.dimensions = new Vector2(10f, 30f);
        StartCoroutine(SceneLoading());
    }

    IEnumerator SceneLoading()
    {
        yield return new WaitForEndOfFrame();
        async = SceneManager.LoadSceneAsync(SceneEnum.MENU);
    }

    void Update()
    {
        if (async != null)
        {
            // Unity's load progress stops at 0.9 until activation, so dividing by 0.9 makes 0.9
            // fill the full 750, while 0.45 gives 375.
            progressBar.dimensions = new Vector2(async.progress * maxWidth / 0.9f, 30f);
            progressBar2.dimensions = new Vector2(async.progress * maxWidth / 0.9f, 30f);
        }
    }
}
