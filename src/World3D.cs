/*
 * Scene-wide holder for the 3D cat. Awake publishes the object as Instance, scales the background
 * to the camera's world size, and limits each "mou" animation state to the listed bones and the
 * jaw. Body-part buttons call the matching on-delegates, which PlayerMenu assigns. A button whose
 * delegate is unset does nothing.
 */
using UnityEngine;
using Core;

public class World3D : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; PlayerMenu reads it in Start, Show and Update.
    /// </summary>
    public static World3D Instance;

    public Camera targetCamera;
    public GameObject background;
    public GameObject catModel;
    public GameObject bottle;
    public GameObject stick;
    public GameObject bubbleSpawnPoint;
    public Transform jaw;
    public Transform[] bones;
    public Transform cup;

    public UIWidget viewBounds;

    public System.Action onRightPaw;
    public System.Action onLefttPaw;
    public System.Action onLeftLeg;
    public System.Action onRightLeg;
    public System.Action onTail;
    public System.Action onStomach;
    public System.Action onHead;

    void Awake()
    {
        Instance = this;
        Vector2 textureBounds = RandomUtils.GetCameraWorldSize(targetCamera);
        // x and y are set to the camera's world width and height; the z scale is kept.
        background.transform.localScale = new Vector3(textureBounds.x, textureBounds.y, background.transform.localScale.z);

        // Mixing transforms limit each "mou" state to those bones, the jaw and their children, so
        // mouth clips can play on another layer without taking over the rest of the body.
        foreach (AnimationState state in this.catModel.GetComponent<Animation>())
        {
            if (state.name.StartsWith("mou"))
            {
                foreach (Transform bone in bones)
                {
                    this.catModel.GetComponent<Animation>()[state.name].AddMixingTransform(bone);
                }

                this.catModel.GetComponent<Animation>()[state.name].AddMixingTransform(jaw);
            }
        }
    }

    public void OnBtnClickRightPaw()
    {
        Debug.Log("OnBtnClickRightPaw");
        OnButtonAction(onRightPaw);
    }

    public void OnBtnClickLeftPaw()
    {
        Debug.Log("OnBtnClickLeftPaw");
        OnButtonAction(onLefttPaw);
    }

    public void OnBtnClickTail()
    {
        Debug.Log("OnBtnClickTail");
        OnButtonAction(onTail);
    }

    public void OnBtnClickRightLeg()
    {
        Debug.Log("OnBtnClickRightLeg");
        OnButtonAction(onRightLeg);
    }

    public void OnBtnClickLeftLeg()
    {
        Debug.Log("OnBtnClickLeftLeg");
        OnButtonAction(onLeftLeg);
    }

    public void OnBtnClickHead()
    {
        Debug.Log("OnBtnClickHead");
        OnButtonAction(onHead);
    }

    public void OnBtnClickStomach()
    {
        Debug.Log("OnBtnClickStomach");
        OnButtonAction(onStomach);
    }

    private void OnButtonAction(System.Action act)
    {
        if (act == null) return;
        act();
    }

    /// <summary>
    /// Same cross-fade as PlayerMenu.PlayDefaultAnimation, but without its check on the
    /// CatEventAudio state.
    /// </summary>
    public void PlayDefaultAnimation()
    {
        Instance.catModel.GetComponent<Animation>()["mout1mute"].layer = 1;
        Instance.catModel.GetComponent<Animation>().CrossFade("mout1mute", 0.5f);
        Instance.catModel.GetComponent<Animation>().CrossFade("default", 0.5f);
    }
}
