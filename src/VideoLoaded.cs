using UnityEngine;
using UnityEngine.UI;

public class VideoLoaded : MonoBehaviour
{

    [SerializeField]
    Slider m_Slider;
    // Start is called before the first frame update
    void Start()
    {
    }
}
