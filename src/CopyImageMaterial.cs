/*
 * Replaces the Image's material with a clone on Awake; an Image must be on the same object.
 */
using UnityEngine;
using UnityEngine.UI;

public class CopyImageMaterial : MonoBehaviour
{
    void Awake()
    {
        //prevent sharing material with other UI elements
        Graphic image = GetComponent<Image>();
        image.material = Instantiate(image.material);
    }
}
