/*
 * Scrolls a camera horizontally by touch and moves two background layers by fixed fractions of its
 * x. Update drags while a finger moves. On release below x 19.2 it snaps to 0 or 19.2 through
 * MoveToPosition, whose eased motion LateUpdate plays. At or beyond 19.2, release hands the last
 * delta to inertia, which keeps the camera between 19.2 and 57.6. Each position write sets all
 * three transforms together, keeping layer x at camera x times each factor with the layers' y and
 * saved z.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class ParallaxScrolling : MonoBehaviour {

    [Header("Parallax objects")]
    public Transform cam;
    public Transform secondLayer;
    public Transform thirdLayer;

    [Header("Parallax variables")]
    public float currentPosition;
    public float desiredPosition;
    public float previousPosition;
    public AnimationCurve curve;

    // Конечные параметры камеры
    public float speedOfSecond = 0.66f;
    public float speedOfThird = 0.33f;

    // Свайп
    public bool swipeLeft;

    // Доп перемещение бэкграунда 

    float yPos, secondZ, thirdZ;
    bool move;
    float time, t;
    Action onComplete;
    Action dragRightComplete, dragLeftComplete;

    void Awake()
    {
        move = false;
        // Aspect ratios strictly between 1.3 and 1.35 raise both layers to y 1, and all others use
        // 0.
        if (Camera.main.aspect > 1.3f && Camera.main.aspect < 1.35f) yPos = 1;
        else yPos = 0;

        secondZ = secondLayer.localPosition.z;
        thirdZ = thirdLayer.localPosition.z;

        ResetPositions();
    }

	void ResetPositions () {
        currentPosition = 0;
        cam.localPosition = Vector3.zero;
        // Layer x is camera x times its factor, so at camera x 19.2 the defaults give 12.672 and
        // 6.336.
        secondLayer.localPosition = new Vector3(currentPosition * speedOfSecond, yPos, secondZ);
        thirdLayer.localPosition = new Vector3(currentPosition * speedOfThird, yPos, thirdZ);
    }

    public void SetPositionDirty(float pos)
    {
        currentPosition = pos;
        // Only negative values are clamped, to 0; this method sets no upper bound.
        if (currentPosition < 0) currentPosition = 0;
        cam.localPosition = Vector3.right * currentPosition;
        secondLayer.localPosition = new Vector3(currentPosition * speedOfSecond, yPos, secondZ);
        thirdLayer.localPosition = new Vector3(currentPosition * speedOfThird, yPos, thirdZ);
    }

    /// <summary>
    /// Only records the start, target and duration and resets the timer; LateUpdate performs the
    /// motion and calls onComplete.
    /// </summary>
    public void MoveToPosition(float pos, float time, Action onComplete = null)
    {
        move = true;
        desiredPosition = pos;
        previousPosition = currentPosition;
        this.time = time;
        t = 0;
        this.onComplete = onComplete;
    }

    public void SetDragCompletitions(Action leftDragComplete, Action rightDragComplete)
    {
        dragLeftComplete = leftDragComplete;
        dragRightComplete = rightDragComplete;
    }

    // Перемещение
    public bool TOUCH_ENABLED = true;
    public float inertialDamping = 0.9f;

    Vector2 touchPosition;
    Vector2 currTouchPosition;

    float inertia;

    void Update()
    {
        if (TOUCH_ENABLED && Input.touchCount > 0)
        {
            // On a touch's Began frame neither branch runs, but touchPosition is still set below.
            // The first move delta is therefore measured from where the finger went down.
            var t1 = Input.GetTouch(0);
            if (t1.phase == TouchPhase.Moved)
            {
                currTouchPosition = GetWorldPosition();
                Vector2 velocity = currTouchPosition - touchPosition;
                velocity = new Vector2(velocity.x, 0);
                // swipeLeft is true when the pointer's world x rose since the last touch frame,
                // which moves the camera toward lower x.
                if (velocity.x > 0) swipeLeft = true;
                else swipeLeft = false;

                cam.Translate(-velocity);
                secondLayer.Translate(-velocity * speedOfSecond);
                thirdLayer.Translate(-velocity * speedOfThird);

                // Dragging is limited to camera x from 0 to 57.6, and the layers are set to match
                // at either edge.
                if (cam.localPosition.x <= 0)
                {
                    cam.localPosition = Vector3.zero;
                    secondLayer.localPosition = new Vector3(0, yPos, secondZ);
                    thirdLayer.localPosition = new Vector3(0, yPos, thirdZ);
                }
                else if (cam.localPosition.x >= 57.6f)
                {
                    cam.localPosition = Vector3.right * 57.6f;
                    secondLayer.localPosition = new Vector3(57.6f * speedOfSecond, yPos, secondZ);
                    thirdLayer.localPosition = new Vector3(57.6f * speedOfThird, yPos, thirdZ);
                }

                currentPosition = cam.localPosition.x;

            }
            else if (t1.phase == TouchPhase.Ended)
            {
                // A release below 19.2 snaps in 0.15 s, with a threshold that depends on the last
                // drag direction. Heading to higher x, anything from 6.4 goes to 19.2; heading to
                // lower x, only positions above 12.8 do. A release at 10 lands on 19.2 in the
                // first case and on 0 in the second.
                if (currentPosition < 19.2f)
                {
                    // Touch stays off during the snap, and both the completion callback and
                    // LateUpdate turn it back on.
                    TOUCH_ENABLED = false;
                    if (!swipeLeft)
                    {
                        if (currentPosition >= 6.4f)
                        {
                            MoveToPosition(19.2f, 0.15f, () =>
                            {
                                TOUCH_ENABLED = true;
                                if (dragLeftComplete != null) dragLeftComplete();
                            });
                        }
                        else
                        {
                            MoveToPosition(0, 0.15f, () =>
                            {
                                TOUCH_ENABLED = true;
                                if (dragRightComplete != null) dragRightComplete();
                            });
                        }
                    }
                    else
                    {
                        if (currentPosition <= 12.8f)
                        {
                            MoveToPosition(0, 0.15f, () =>
                            {
                                TOUCH_ENABLED = true;
                                if (dragRightComplete != null) dragRightComplete();
                            });
                        }
                        else
                        {
                            MoveToPosition(19.2f, 0.15f, () =>
                            {
                                TOUCH_ENABLED = true;  
                                if (dragLeftComplete != null) dragLeftComplete();
                            });
                        }
                    }
                } else
                {
                    // Inertia is the last frame's world delta, reused each frame as a
                    // per-frame displacement.
                    inertia = GetWorldPosition().x - touchPosition.x;
                }
            }

            touchPosition = GetWorldPosition();
        }
        else if (TOUCH_ENABLED && inertia != 0)
        {

            // Runs only when no touch is present, and shifts the camera by a fixed amount per
            // frame, so the distance covered depends on frame rate.
            Vector2 dP = Vector2.right * inertia;

            cam.Translate(-dP);
            secondLayer.Translate(-dP * speedOfSecond);
            thirdLayer.Translate(-dP * speedOfThird);

            if (inertia > 0)
            {
                // Decay is linear, not multiplicative: with damping 0.9 and a 0.02 s frame, inertia
                // loses 0.018 per frame, and anything under 0.1 stops at once.
                inertia -= inertialDamping * Time.deltaTime;
                if (inertia < 0.1f) inertia = 0;
            }
            else
            {
                inertia += inertialDamping * Time.deltaTime;
                if (inertia > -0.1f) inertia = 0;
            }

            // Inertial motion is clamped to 19.2 through 57.6 and stops at either edge, so it
            // never carries the camera into the snapping range below 19.2.
            if (cam.localPosition.x <= 19.2f)
            {
                cam.localPosition = Vector3.right * 19.2f;
                secondLayer.localPosition = new Vector3(19.2f * speedOfSecond, yPos, secondZ);
                thirdLayer.localPosition = new Vector3(19.2f * speedOfThird, yPos, thirdZ);
                inertia = 0;
            }
            else if (cam.localPosition.x >= 57.6f)
            {
                cam.localPosition = Vector3.right * 57.6f;
                secondLayer.localPosition = new Vector3(57.6f * speedOfSecond, yPos, secondZ);
                thirdLayer.localPosition = new Vector3(57.6f * speedOfThird, yPos, thirdZ);
                inertia = 0;
            }
        }
    }

    void LateUpdate()
    {
        if (!move) return;

        // Example: with time 0.15 and t at 0.075, SmoothStep gives the midpoint. Once t passes
        // time, the camera is placed exactly on the target.
        t += Time.smoothDeltaTime;
        if (t > time)
        {
            move = false;
            SetPositionDirty(desiredPosition);
            if (onComplete != null) onComplete();
            // Set after onComplete runs, so touch ends up enabled after every tweened move even if
            // the callback turned it off.
            TOUCH_ENABLED = true;
            return;
        }
        currentPosition = Mathf.SmoothStep(previousPosition, desiredPosition, t / time);
        cam.localPosition = Vector3.right * currentPosition;
        secondLayer.localPosition = new Vector3(currentPosition * speedOfSecond, yPos, secondZ);
        thirdLayer.localPosition = new Vector3(currentPosition * speedOfThird, yPos, thirdZ);
    }

    Vector2 GetWorldPosition()
    {
        // Converts Input.mousePosition through the scrolling camera, so the result shifts with
        // that camera's current position.
        return cam.GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);
    }
}
